/*
 * Four kinds of member access: field, property, array element and dictionary element.
 */
namespace aldeTor.Helpers
{
    public enum ObjFieldType
    {
        Field = 0,
        Property,
        ArrayElement,
        DictElement
    }
}
