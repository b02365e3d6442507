/*
 * Wraps one value as Data, so a value kept on an order serialises as JSON such as {"Data":"..."}.
 */
namespace Plugin.Quademex.App.Models
{
    public class OrderExternalData<T>
    {
        public T Data { get; set; }
    }
}
