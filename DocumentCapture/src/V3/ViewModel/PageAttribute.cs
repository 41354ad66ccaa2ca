/*
 * Holds a single page attribute type value through a settable property.
 */
namespace DocumentCapture.V3.ViewModel
{
    public class PageAttribute
    {
        public PageAttributeType AttrType { get; set; }
    }
}
