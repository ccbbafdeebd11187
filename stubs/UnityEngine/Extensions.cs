// Stand-in for the UI-extension scroll views: the FancyScrollView base the project's views extend, and the SideScrollView the shop selects items on.
namespace UnityEngine.UI.Extensions
{
    public class FancyScrollView<TData, TContext> : MonoBehaviour where TContext : class { }
}

namespace UnityEngine.UI.Extensions.Examples
{
    // A picker over its children: remembers which one is selected.
    public class SideScrollView : MonoBehaviour
    {
        public int SelectedIndex { get; private set; } = -1;
        public void SelectItem(int index) => SelectedIndex = index;
    }
}
