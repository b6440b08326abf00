namespace GardaRia.Screens.Start
{
    /// <summary>
    /// How an account is created: with email and password, with Facebook, or with Apple.
    /// </summary>
    public enum CreateAccountKind
    {
        Email,
        Facebook,
        Apple
    }
}
