/*
 * User control that renders a given integer id as text in its text block.
 */
using Microsoft.UI.Xaml.Controls;

namespace Obrotro.EngineUI.App;

internal sealed partial class DisplayIdControl : UserControl
{
    public DisplayIdControl()
    {
        InitializeComponent();
    }

    public void ShowId(int id)
    {
        Block_Id.Text = id.ToString();
    }
}
