namespace MailActionUI2
{
    /// <summary>
    /// A recipient picked in the address book: display name and mail address.
    /// </summary>
    public class AddressInfo
    {
        public string Name { get; set; }

        public string Address { get; set; }
    }
}
