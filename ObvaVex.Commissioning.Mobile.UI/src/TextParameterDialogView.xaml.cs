using ObvaVex.Commissioning.Mobile.Utils;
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
    /// View que representa um modal dialog para inserção de texto
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextParameterDialogView : PopupPage
    {
        /// <summary>
        /// Obtém a view model que contém o contexto de bind desta view
        /// </summary>
        public TextParameterDialogViewModel ViewModel => BindingContext as TextParameterDialogViewModel;

        // Define qual é o line spacing por defeito na Description
        readonly double defaultLineSpacing = 1.5;

        /// <summary>
        /// Construtor de TextParameterDialogView
        /// </summary>
        public TextParameterDialogView()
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
        /// Evento chamado quando o utilizador alterar o valor atual
        /// em casos excepionais
        /// </summary>
        /// <param name="sender">Objeto que despoletou o evento</param>
        /// <param name="e">Parâmetros adicionais passados com este evento</param>
        private void Value_TextChanged(object sender, TextChangedEventArgs e)
        {
            string error;
            if (ValueText != null)
            {
                ParametersHelpers.IsValidValueForVariable(
                    ViewModel.Parameter,
                    ValueText.Text,
                    conversionZoneUomApplied: true,
                    out error);
            }
            else
            {
                error = String.Empty;
            }

            ViewModel.Error = error;
            ViewModel.ErrorExists = !String.IsNullOrWhiteSpace(error);
        }

        /// <summary>
        /// Evento chamado quando o utilizador confirma o novo valor
        /// </summary>
        /// <param name="sender">Objeto que despoletou o evento</param>
        /// <param name="args">Parâmetros adicionais passados com este evento</param>
        async void Ok_Clicked(object sender, EventArgs args)
        {
            // Se o ViewModel for nulo não faz nada
            if (ViewModel == null) return;

            // Quando o parâmetro for ReadOnly 
            // (ou a janela é pedida por uma notificação de um parâmetro sem interface gráfica,
            // neste caso o valor do parâmetro não pode ser alterado)
            if (ViewModel.IsReadOnly)
            {
                // Fecha a janela
                if (PopupNavigation.Instance.PopupStack.Contains(this))
                    await PopupNavigation.Instance.RemovePageAsync(this, sendPopupNavigationEvents: true);

                ViewModel?.ManualResetEvent?.Set();
                return;
            }
            else
            {
                string error = null;

                // Verifica se o valor introduzido no editor é válido
                var valid = ValueText == null || ParametersHelpers.IsValidValueForVariable(
                    ViewModel.Parameter,
                    ValueText.Text,
                    conversionZoneUomApplied: true,
                    out error);

                // Caso o valor com formato inválido é necessário alterar o valor inserido
                if (!valid)
                {
                    if (ViewModel.Error != null)
                    {
                        ViewModel.Error = error;
                    }

                    return;
                }

                // Sincroniza o valor que estava na view com o valor do Variable no Parameter
                ViewModel.SetVariableFromView();

                if (PopupNavigation.Instance.PopupStack.Contains(this))
                    await PopupNavigation.Instance.RemovePageAsync(this, sendPopupNavigationEvents: true);

                ViewModel.ManualResetEvent?.Set();
            }

            // Se existir alguma ação para executar ao clicar no botão OK fá-la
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
