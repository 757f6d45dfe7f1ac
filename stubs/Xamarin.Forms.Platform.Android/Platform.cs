// Stand-in for Xamarin.Forms.Platform.Android: the activity that hosts a Xamarin.Forms app, Forms.Init, the
// renderers an app exports for its views (as Xamarin.Forms does, each Slider of a page shown gets one) and
// Color.ToAndroid.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static bool initialized;

        // From here on, the pages shown get the renderers that the loaded assemblies export.
        public static void Init(Context activity, Android.OS.Bundle bundle)
        {
            if (!initialized) Screen.PageShown += render;
            initialized = true;
        }

        private static void render(Page page)
        {
            foreach (ExportRendererAttribute export in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()))
                foreach (Slider slider in page.Descendants().OfType<Slider>().Where(s => s.Renderer == null && export.Handler.IsInstanceOfType(s)))
                    ((SliderRenderer)Activator.CreateInstance(export.Target, Android.App.Application.Context)).setElement(slider);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }
        public Type Target { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        // The app's MainPage comes to the screen.
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            Screen.setMainPage(application.MainPage);
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    // The native SeekBar that draws a Slider.
    public class SliderRenderer
    {
        public SliderRenderer(Context context)
        {
            // The SeekBar exists from construction here. In Xamarin.Forms, SliderRenderer creates
            // it in OnElementChanged, so an override there that reads Control before calling base
            // gets null.
            Control = new SeekBar(context);
        }

        public SeekBar Control { get; }
        public Slider Element { get; private set; }

        internal void setElement(Slider slider)
        {
            Slider old = Element;
            Element = slider;
            OnElementChanged(new ElementChangedEventArgs<Slider>(old, slider));
            slider.Renderer = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
        }
    }
}
