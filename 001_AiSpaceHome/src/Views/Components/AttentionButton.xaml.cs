/*
 * Button tied to one Product; a click opens a RequirementPopup for that product through
 * ContentDialogService.
 */
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace AiSpaceHome.Views.Components
{
    /// <summary>
    /// Interaction logic for AttentionButton.xaml
    /// </summary>
    public partial class AttentionButton : Button
    {
        private const string TAG = "[AttentionButton]";

        private readonly Product _product;

        public AttentionButton(Product product)
        {
            InitializeComponent();
            _product = product;
        }

        protected override void OnClick()
        {
            base.OnClick();

            // With a null product the click still runs the base behaviour but opens no popup.
            if(_product != null)
            {
                ContentDialogService.ShowDialog(new RequirementPopup(_product));
            }
        }
    }
}
