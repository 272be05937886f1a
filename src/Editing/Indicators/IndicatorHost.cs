/*
 * Nests a span indicator subclass inside the editor host whose override reports that the indicator
 * makes no font change.
 */
using ActiproSoftware.SyntaxEditor;
using System.Runtime.CompilerServices;

namespace Editing.Indicators
{
	internal class IndicatorHost : EditorHosting.EditorHostBase
	{
		private class NoFontChangeSpanIndicator : SpanIndicator
		{
			public override bool HasFontChange
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return false;
				}
			}
		}
	}
}
