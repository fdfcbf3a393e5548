/*
 * A MAUI content page whose constructor loads the layout declared in its XAML.
 */
namespace AgenciaVirtualApp;

public partial class MainPage : Microsoft.Maui.Controls.ContentPage
{
    public MainPage()
    {
        InitializeComponent();
    }
}
