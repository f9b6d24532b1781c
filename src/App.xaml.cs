using System.Windows;

namespace FS20MST2;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
