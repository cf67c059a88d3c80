/*
 * Three enums, each listing Name, Description and Unknown as keys for groups, subgroups and
 * properties.
 */
namespace Valbeto.DynamicConfiguration.Controls
{
    public enum PropertyGroupProperty
    {
        Name,
        Description,
        Unknown
    }

    public enum PropertySubGroupProperty
    {
        Name,
        Description,
        Unknown
    }

    public enum PropertyProperty
    {
        Name,
        Description,
        Unknown
    }

}
