using System.Windows;

namespace SGPMVeltalix
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
    }
}
