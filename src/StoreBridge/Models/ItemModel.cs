/*
 * One shop item with an id, name, description and decimal price.
 */
namespace StoreBridge.Models
{
    public class ItemModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
    }
}
