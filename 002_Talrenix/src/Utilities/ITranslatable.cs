using System.Resources;
using System.Globalization;
namespace Talrenix.Utilities
{
    /// <summary>
    /// Any class that needs to report content in another language will implement ITranslatable. 
    /// </summary>
    public interface ITranslatable
    {
        /// <summary>
        /// Implements the translation of content into a user-defined language.
        /// </summary>
        /// <param name="resources">The resource manager obtains resource values that are localized for the current UI culture.</param>
        /// <param name="culture">Current UI Culture information</param>
        void Translate(ResourceManager resources, CultureInfo culture);
    }
}
