namespace EscapeSystem
{
    /// <summary>
    /// A held item: its picture's name and its tag.
    /// </summary>
    public class ItemInfo
    {
        public string itemname;
        public string tag;

        public ItemInfo(string itemname, string tag)
        {
            this.itemname = itemname;
            this.tag = tag;
        }
    }
}
