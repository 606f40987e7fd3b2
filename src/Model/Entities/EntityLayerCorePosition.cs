/*
 * Three positions an entity layer can take relative to the core.
 */
namespace sydeTro.RevitPlugin.Model.Entities
{
    internal enum EntityLayerCorePosition
    {
        AboveCore,

        Between,

        BelowCore
    }
}
