/*
 * Lets a scroll view be declared with just a data type, by supplying an empty context class.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public sealed class FancyScrollViewNullContext
    {
    }

    public class FancyScrollView<TData> : FancyScrollView<TData, FancyScrollViewNullContext>
    {
    }
}
