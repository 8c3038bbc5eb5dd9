namespace PhantomBrigade.Data
{
    /// <summary>
    /// The part of the text helpers that reads the input settings: bindings shown in text.
    /// </summary>
    public static partial class TextLibraryHelper
    {
        static partial void ResolveInputActionText(string actionKey, bool spriteWrap, ref string result)
        {
            result = SettingUtility.GetValueTextForInputAction(actionKey, spriteWrap);
        }
    }
}
