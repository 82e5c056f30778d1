/*
 * Base of the view models shown in a Prism region: the region calls OnNavigatedTo when the view is
 * entered and OnNavigatedFrom when it is left, and reuses the instance on later navigations.
 */
using Prism.Regions;

namespace VoiceChanger.Core.Primitives;

public abstract class NavigationViewModel : ViewModelBase, INavigationAware
{
    public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public virtual void OnNavigatedTo(NavigationContext navigationContext)
    {
    }

    public virtual void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
}
