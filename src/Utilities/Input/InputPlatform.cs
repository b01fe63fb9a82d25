namespace Utilities.Input
{
    /// <summary>
    /// Platform an input configuration is built for.
    /// </summary>
    public enum InputPlatform
    {
        TOUCH,
        PC
    }
}
