/*
 * Common base of the bindable models and view models: an ObservableObject, so the toolkit's
 * [ObservableProperty] fields of derived partial classes get their generated properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VoiceChanger.Core.Primitives;

public abstract class ViewModelBase : ObservableObject
{
}
