/*
 * Wraps DataManagerText.GetText for the ui_hints and ui_combat sectors, always passing false as
 * its third argument.
 */
using PhantomBrigade.Data;

namespace PhantomBrigade.Data
{
	public static class TextShortcuts
	{
		public static string GetUIHint(string textKey)
		{
			return DataManagerText.GetText("ui_hints", textKey, false);
		}
		
		public static string GetUICombat(string textKey)
		{
			return DataManagerText.GetText("ui_combat", textKey, false);
		}
	}
}
