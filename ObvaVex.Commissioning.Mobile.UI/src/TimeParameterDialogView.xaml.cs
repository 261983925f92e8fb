using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// View que representa um modal dialog para inserção de um tempo
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeParameterDialogView : PopupPage
    {
        /// <summary>
        /// Obtém a view model que contém o contexto de bind desta view
        /// </summary>
        public TimeParameterDialogViewModel ViewModel => BindingContext as TimeParameterDialogViewModel;

        // Define qual é o line spacing por defeito na Description
        readonly double defaultLineSpacing = 1.5;

        /// <summary>
        /// Construtor de TimeParameterDialogView
        /// </summary>
        public TimeParameterDialogView()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;

            Dialog.WidthRequest = Math.Min(Xamarin.Forms.Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);

            // Indica onde termina a altura da Description
            // (caso esta tenha mais do que 5 linhas) para o label Description ter scroll
            DescriptionScroll.SizeChanged += (sender, e) =>
            {
                // Calcula a altura de 5 linhas de texto (tendo em conta o line/row spacing)
                double fiveLines = (Description.FontSize + defaultLineSpacing * 2) * 5;

                // Se a altura da Description for menor do que 5 linhas então o scroll fica com essa
                // altura. Caso contrário o scroll terá a altura de 5 linhas de texto
                double height = Math.Min(Description.Height, fiveLines);

                // Faz com que o scroll só ocupe 5 linhas de texto (caso a Description tenha mais que isto)
                DescriptionScroll.MinimumHeightRequest = height;
                DescriptionScroll.HeightRequest = height;
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel != null)
            {
                if (ViewModel.IsNotReadOnly)
                {
                    buttonsGrid.ColumnDefinitions[0].Width = 0;
                }
                else
                {
                    buttonsGrid.ColumnDefinitions[1].Width = 0;
                }

                this.ForceLayout();
            }
        }

        /// <summary>
        /// Evento chamado quando o utilizador confirma o novo valor
        /// </summary>
        /// <param name="sender">Objeto que despoletou o evento</param>
        /// <param name="args">Parâmetros adicionais passados com este evento</param>
        async void Ok_Clicked(object sender, EventArgs args)
        {
            // Sincroniza o valor que estava na view com o valor do Variable no Parameter
            ViewModel.SetVariableFromView();

            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, sendPopupNavigationEvents: true);

            ViewModel?.ManualResetEvent?.Set();

            if (ViewModel.OnOk != null)
                await ViewModel.OnOk();
        }

        /// <summary>
        /// Evento chamado quando o utilizador escolhe cancelar a ação
        /// que levou à criação desta view
        /// </summary>
        /// <param name="sender">Objeto que despoletou o evento</param>
        /// <param name="args">Parâmetros adicionais passados com este evento</param>
        async void Cancel_Clicked(object sender, EventArgs args)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, sendPopupNavigationEvents: true);

            ViewModel?.ManualResetEvent?.Set();
        }

        private void Star_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsStarred = !ViewModel.IsStarred;
        }
    }
}
