/*
 * Exposes a settable property delegate on an object.
 */
namespace VELVEREN.Data
{
    public interface IProperyDelegateAccessable
    {
        IPropertyDelegate propertyDelegate { get; set; }
    }
}
