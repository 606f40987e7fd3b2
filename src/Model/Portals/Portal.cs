namespace sydeTro.RevitPlugin.Model.Portals
{
    /// <summary>
    /// A portal the signed-in user can browse, as the portal service lists it.
    /// </summary>
    public class Portal
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
