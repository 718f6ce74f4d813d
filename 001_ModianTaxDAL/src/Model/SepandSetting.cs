namespace Modian.Tax.Model
{
    public class SepandSetting
    {
        public int Id { get; set; }
        public string SepandPOSInstallationPath { get; set; }
        public string DeliveryId { get; set; }
    }
}
