/*
 * Lets a delegate veto a property change, then hear that it happened.
 */
namespace VELVEREN.Data
{
    public interface IPropertyDelegate
    {
        bool PropertyShouldChange(Property property, object value);
        void PropertyDidChanged(Property property, object value);
    }
}
