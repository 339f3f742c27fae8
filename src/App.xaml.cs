using System.Windows;

namespace LicenseApplication
{
    public partial class App : Application
    {
    }
}
