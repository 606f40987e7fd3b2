/*
 * Adds button text and two image strings to the ribbon metadata.
 */
namespace sydeTro.RevitPlugin.Ribbon {
    internal interface IButtonMetaData : IRibbonMetaData {
        string Text { get; }
        string Image { get; }
        string LargeImage { get; }
    }
}
