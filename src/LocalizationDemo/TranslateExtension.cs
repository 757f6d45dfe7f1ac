using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LocalizationDemo
{
    /// <summary>
    /// Textos traducidos: translate(key) en el codigo y {local:Translate Text=key} en el XAML.
    /// Una clave desconocida se devuelve tal cual.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private static ResourceManager resourceManager = new ResourceManager("LocalizationDemo.AppResources", typeof(TranslateExtension).GetTypeInfo().Assembly);

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return translate(Text);
        }

        /// <summary>
        /// A null key gives an empty string. A key with no resource entry comes back unchanged, so
        /// a missing translation shows the key itself.
        /// </summary>
        public string translate(string key)
        {
            if (key == null)
            {
                return "";
            }
            return resourceManager.GetString(key) ?? key;
        }
    }
}
