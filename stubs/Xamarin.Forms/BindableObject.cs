// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): bindable objects, bindable properties, elements and their names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public object DefaultValue { get; private set; }
        internal BindingPropertyChangedDelegate changed;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            // The binding mode and declaring type are stored nowhere, so every binding here runs
            // one way from source to target, while Xamarin.Forms honors modes such as TwoWay.
            return new BindableProperty { PropertyName = propertyName, ReturnType = returnType, DefaultValue = defaultValue, changed = propertyChanged };
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        private readonly Dictionary<BindableProperty, string> bindings = new Dictionary<BindableProperty, string>();
        private object bindingContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object GetValue(BindableProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            object old = GetValue(property);
            values[property] = value;
            if (!Equals(old, value))
            {
                property.changed?.Invoke(this, old, value);
                OnPropertyChanged(property.PropertyName);
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Path "." binds the context itself, any other path a property of it.
        public void SetBinding(BindableProperty targetProperty, string path)
        {
            bindings[targetProperty] = path;
            applyBinding(targetProperty, path);
        }

        private void applyBinding(BindableProperty property, string path)
        {
            if (bindingContext == null) return;
            // The path is read once by reflection, with no subscription to the context's
            // PropertyChanged, so later changes to the source do not reach the target, unlike
            // Xamarin.Forms bindings. A path with dots or an unknown name sets null.
            SetValue(property, path == "." ? bindingContext : bindingContext.GetType().GetProperty(path)?.GetValue(bindingContext));
        }

        public object BindingContext
        {
            get { return bindingContext; }
            set
            {
                bindingContext = value;
                foreach (var b in bindings) applyBinding(b.Key, b.Value);
                if (this is Element e)
                    foreach (Element child in e.LogicalChildren) child.BindingContext = value;
                OnPropertyChanged(nameof(BindingContext));
            }
        }
    }

    public abstract class Element : BindableObject
    {
        private Dictionary<string, object> names;

        public Element Parent { get; internal set; }

        // The x:Name the XAML gave it, as Xamarin.Forms' loader sets it.
        public string StyleId { get; set; }

        internal virtual IEnumerable<Element> LogicalChildren { get { yield break; } }

        // The element and all below it, for hosts that walk a page (renderers, drivers).
        public IEnumerable<Element> Descendants()
        {
            foreach (Element child in LogicalChildren)
            {
                yield return child;
                foreach (Element below in child.Descendants()) yield return below;
            }
        }

        internal void registerName(string name, object element)
        {
            if (names == null) names = new Dictionary<string, object>();
            names[name] = element;
            if (element is Element e && e.StyleId == null) e.StyleId = name;
        }

        public object FindByName(string name)
        {
            object found;
            for (Element e = this; e != null; e = e.Parent)
                if (e.names != null && e.names.TryGetValue(name, out found)) return found;
            return null;
        }

        public T FindByName<T>(string name)
        {
            return (T)FindByName(name);
        }

        internal void adopt(Element child)
        {
            child.Parent = this;
            if (child.BindingContext == null && BindingContext != null) child.BindingContext = BindingContext;
        }
    }

    // A list whose elements get this owner as parent; tells the owner when it changes.
    public class ElementList<T> : Collection<T>
    {
        private readonly Element owner;
        private readonly Action changed;

        internal ElementList(Element owner, Action changed = null)
        {
            this.owner = owner;
            this.changed = changed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element e && owner != null) owner.adopt(e);
            changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is Element e) e.Parent = null;
            base.RemoveItem(index);
            changed?.Invoke();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            if (item is Element e && owner != null) owner.adopt(e);
            changed?.Invoke();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            changed?.Invoke();
        }
    }
}
