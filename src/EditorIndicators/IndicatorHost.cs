/*
 * Nests a span indicator inside the editor host whose HasFontChange always returns false, so text
 * it marks is drawn in the editor's current font.
 */
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using LINQPad.LanguageServices;

#pragma warning disable 109
namespace EditorIndicators
{
    internal class IndicatorHost : EditorHosting.EditorHostBase
    {
        private class CustomSpanIndicator : SpanIndicator
        {
            public override bool HasFontChange
            {
                get
                {
                    return false;
                }
            }
        }
    }
}
