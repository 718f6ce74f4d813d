using System;

namespace Modian.Tax.Model
{
    /// <summary>
    /// One line of a Sepand invoice as read from a Sepand POS database; not a table.
    /// </summary>
    public class Facture
    {
        public int Id { get; set; }
        public int FakeId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? PayOffDate { get; set; }
        public string EconomicalNumber { get; set; }
        public string WareTaxId { get; set; }
        public string WareName { get; set; }
        public decimal WareQuantity { get; set; }
        public decimal WareBasePrice { get; set; }
        public decimal? DiscountPrice { get; set; }
        public decimal TaxPercent { get; set; }
    }
}
