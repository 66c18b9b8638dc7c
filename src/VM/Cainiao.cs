namespace RennoTo.VM
{
    /// <summary>
    /// Whether a Cainiao captcha is pending in the web view; ViewWebPage clears it when it leaves
    /// the Cainiao site.
    /// </summary>
    public static class Cainiao
    {
        public static bool doCaptcha;
    }
}
