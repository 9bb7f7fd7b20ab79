namespace Calrara.App
{
    /// <summary>
    /// Marks a screen that a presenter drives.
    /// </summary>
    public interface IView
    {
    }
}
