/*
 * Lets a container return its data item typed as a reference type T.
 */
namespace Valbeto.DynamicConfiguration.Controls
{
    public interface IDataItemsContainer
    {
        T GetDataItem<T>() where T : class;
    }
}
