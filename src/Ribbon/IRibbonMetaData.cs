/*
 * Read-only description of a ribbon item: its tab, panel name and index, texts, tooltip image,
 * visibility and enabled flag.
 */
namespace sydeTro.RevitPlugin.Ribbon {
    internal interface IRibbonMetaData
    {
        int PanelIndex { get; }
        string TabName { get; }
        string PanelName { get; }
        string LongDescription { get; }
        string Name { get; }
        string Tooltip { get; }
        string TooltipImage { get; }
        bool Visible { get; }
        bool Enabled { get; }
    }
}
