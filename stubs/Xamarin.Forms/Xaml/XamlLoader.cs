// Stand-in for Xamarin.Forms.Xaml: the run-time loader that builds a page's element tree from its .xaml
// (an embedded resource of the page's assembly) with attributes, attached properties, markup extensions,
// event handlers and names.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    public static class Extensions
    {
        private const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        private const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

        // Builds the tree of the .xaml whose x:Class is callingType into view.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            Assembly assembly = callingType.Assembly;
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                XDocument doc;
                using (Stream s = assembly.GetManifestResourceStream(name)) doc = XDocument.Load(s);
                if ((string)doc.Root.Attribute(XName.Get("Class", XNs)) == callingType.FullName)
                {
                    fill(view, doc.Root, (Element)(object)view);
                    return view;
                }
            }
            throw new XamlParseException("No XAML resource for " + callingType.FullName);
        }

        private static void fill(object target, XElement node, Element root)
        {
            foreach (XAttribute a in node.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name.Namespace == XNs)
                {
                    // Only x:Name is acted on, and any other x: attribute, such as x:Key, is
                    // ignored here, unlike Xamarin.Forms, which honours them.
                    if (a.Name.LocalName == "Name") root.registerName(a.Value, target);
                    continue;
                }
                string name = a.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    setAttached(target, typeFor(node.GetDefaultNamespace(), name.Substring(0, dot), root, false),
                        name.Substring(dot + 1), a.Value, node, root);
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(name);
                if (property != null)
                {
                    property.SetValue(target, value(a.Value, property.PropertyType, node, root));
                    continue;
                }
                EventInfo ev = target.GetType().GetEvent(name);
                MethodInfo handler = root.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (ev == null || handler == null) throw new XamlParseException("Cannot set " + name + "=\"" + a.Value + "\" on " + target.GetType().Name);
                ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
            }
            foreach (XElement child in node.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    PropertyInfo property = target.GetType().GetProperty(local.Substring(dot + 1));
                    if (property.GetValue(target) is IList list)
                        foreach (XElement item in child.Elements()) list.Add(create(item, root));
                    else
                        property.SetValue(target, create(child.Elements().First(), root));
                    continue;
                }
                var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                PropertyInfo contentProperty = content == null ? null : target.GetType().GetProperty(content.Name);
                if (contentProperty == null) throw new XamlParseException(target.GetType().Name + " takes no content");
                if (contentProperty.GetValue(target) is IList items) items.Add(create(child, root));
                else contentProperty.SetValue(target, create(child, root));
            }
        }

        private static object create(XElement node, Element root)
        {
            // An element type that can't be found reaches Activator.CreateInstance as null and
            // throws ArgumentNullException here, unlike Xamarin.Forms, which throws
            // XamlParseException.
            object element = Activator.CreateInstance(typeFor(node.Name.Namespace, node.Name.LocalName, root, false));
            fill(element, node, root);
            return element;
        }

        // The type of an XML name: the forms namespace is Xamarin.Forms, clr-namespace:N[;assembly=A] is N,
        // looked up in the page's assembly, then in every assembly loaded.
        private static Type typeFor(XNamespace ns, string name, Element root, bool extension)
        {
            string clr = ns == FormsNs ? "Xamarin.Forms" : ns.NamespaceName.Replace("clr-namespace:", "").Split(';')[0];
            var assemblies = new[] { root.GetType().Assembly, typeof(Element).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in assemblies)
            {
                Type type = (extension ? assembly.GetType(clr + "." + name + "Extension") : null) ?? assembly.GetType(clr + "." + name);
                if (type != null) return type;
            }
            if (extension) throw new XamlParseException("Unknown markup extension " + name);
            return null;
        }

        private static void setAttached(object target, Type owner, string property, string text, XElement node, Element root)
        {
            MethodInfo setter = owner?.GetMethod("Set" + property, BindingFlags.Public | BindingFlags.Static);
            // An attached property whose owner type or public static Set method can't be found is
            // skipped without error here, unlike Xamarin.Forms, which throws XamlParseException.
            if (setter == null) return; // an attached property this stand-in has no use for
            setter.Invoke(null, new[] { target, value(text, setter.GetParameters()[1].ParameterType, node, root) });
        }

        // An attribute's text as a value of the property's type, or what the markup extension in braces provides.
        private static object value(string text, Type type, XElement node, Element root)
        {
            if (text.StartsWith("{") && text.EndsWith("}"))
            {
                string[] parts = text.Substring(1, text.Length - 2).Trim().Split(new[] { ' ' }, 2);
                string[] qname = parts[0].Split(':');
                XNamespace ns = qname.Length > 1 ? node.GetNamespaceOfPrefix(qname[0]) : node.GetDefaultNamespace();
                Type extensionType = typeFor(ns, qname.Last(), root, true);
                object extension = Activator.CreateInstance(extensionType);
                if (parts.Length > 1)
                    foreach (string arg in parts[1].Split(','))
                    {
                        string[] kv = arg.Split(new[] { '=' }, 2);
                        string propertyName = kv.Length > 1 ? kv[0].Trim() : extensionType.GetCustomAttribute<ContentPropertyAttribute>(true).Name;
                        PropertyInfo p = extensionType.GetProperty(propertyName);
                        p.SetValue(extension, value(kv.Last().Trim(), p.PropertyType, node, root));
                    }
                // Markup extensions get a null service provider here, unlike Xamarin.Forms, which
                // passes one offering services such as the target object and property. An
                // extension that asks it for a service fails in this stub.
                object provided = ((IMarkupExtension)extension).ProvideValue(null);
                return provided is string s && type != typeof(string) && type != typeof(object) ? value(s, type, node, root) : provided;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Color))
                return text.StartsWith("#") ? Color.FromHex(text) : typeof(Color).GetField(text).GetValue(null);
            if (type == typeof(LayoutOptions)) return typeof(LayoutOptions).GetField(text).GetValue(null);
            double[] numbers = null;
            if (type == typeof(Thickness))
            {
                numbers = text.Split(',').Select(n => double.Parse(n, inv)).ToArray();
                return numbers.Length == 1 ? new Thickness(numbers[0]) : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1])
                    : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto") return new GridLength(1, GridUnitType.Auto);
                if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), inv), GridUnitType.Star);
                return new GridLength(double.Parse(text, inv), GridUnitType.Absolute);
            }
            if (type == typeof(Font))
            {
                Font font = new Font { FontSize = -1 };
                foreach (string part in text.Split(',').Select(p => p.Trim()))
                {
                    double size;
                    FontAttributes attribute;
                    if (double.TryParse(part, NumberStyles.Float, inv, out size)) font.FontSize = size;
                    else if (Enum.TryParse(part, out attribute)) font.FontAttributes |= attribute;
                    else font.FontFamily = part;
                }
                return font;
            }
            MethodInfo fromString = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(string));
            if (fromString != null) return fromString.Invoke(null, new object[] { text });
            return Convert.ChangeType(text, type, inv);
        }
    }
}
