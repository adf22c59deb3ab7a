using System;
using Guardian.Resources;
using Xamarin.Forms.Xaml;

namespace Guardian.Helpers
{
    // {Text:Translate Text=KEY}: the text of KEY in AppResources
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Text == null ? "" : AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }
    }
}
