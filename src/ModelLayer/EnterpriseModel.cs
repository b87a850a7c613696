namespace ModelLayer
{
    public class EnterpriseModel
    {
        public int StoreId { get; set; }

        public string StoreName { get; set; }
    }
}
