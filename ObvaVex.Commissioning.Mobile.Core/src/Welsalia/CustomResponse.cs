/*
 * Wraps a JSON page of items together with a size value.
 */
namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public class CustomResponse<T>
    {
        public int Size { get; }

        public T[] Resources { get; }

        [Newtonsoft.Json.JsonConstructorAttribute]
        public CustomResponse(int size, T[] resources)
        {
            Size = size;
            // A null array becomes an empty one, so Resources can be enumerated without a null
            // check, while Size keeps whatever value arrived.
            Resources = resources ?? new T[] { };
        }
    }
}
