using System;
using System.Resources;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Albelio.Solrimex.Mobile.Common
{
    /// <summary>
    /// XAML: {appresources:Translate Key} or {appresources:Translate Text=Key} gives the text of Key
    /// in AlbelioTranslations.AppResources. An unknown key shows as the key itself.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        // Resource names are unique ignoring case (the resx build drops "OK" as a duplicate of
        // "Ok"), so keys are looked up ignoring case: {appresources:Translate Text=OK} finds "Ok".
        private static readonly ResourceManager resourceManager =
            new ResourceManager(typeof(AlbelioTranslations.AppResources)) { IgnoreCase = true };

        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Text))
                return string.Empty;

            return resourceManager.GetString(Text, AlbelioTranslations.AppResources.Culture) ?? Text;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
