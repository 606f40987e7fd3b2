/*
 * Named item that evaluates a filter string, re-evaluates a remote filter, and reports visibility,
 * target status and a view of its sub-results.
 */
using System.ComponentModel;

namespace sydeTro.RevitPlugin.ViewModel.Filter {
    internal interface IFilterEvaluator {
        string Name { get; }
        void EvalFilter(string filter);
        void ReEvaluateRemoteFilter();
        bool IsFiltersTarget { get; }
        bool IsVisible { get; }
        ICollectionView SubResults { get; }
        bool ContainsFilterTargets { get; }
        void EnsureVisible();
    }
}
