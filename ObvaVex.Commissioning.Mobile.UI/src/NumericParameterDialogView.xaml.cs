using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// View que representa um modal dialog para inserção de valor numérico
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericParameterDialogView : PopupPage
    {
        /// <summary>
        /// Variável auxiliar
        /// </summary>
        bool anyButtonPressed = false;

        /// <summary>
        /// Obtém a view model que contém o contexto de bind desta view
        /// </summary>
        public NumericParameterDialogViewModel ViewModel => BindingContext as NumericParameterDialogViewModel;

        // Define qual é o line spacing por defeito na Description
        readonly double defaultLineSpacing = 1.5;

        /// <summary>
        /// Construtor de NumericParameterDialogView
        /// </summary>
        public NumericParameterDialogView()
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
            if (Value != null)
            {
                ParametersHelpers.IsValidValueForVariable(
                    ViewModel.Parameter,
                    Value.Text,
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
        /// Elimina carateres do texto escrito
        /// </summary>
        /// <param name="sender">Objeto que despoletou o evento</param>
        /// <param name="e">Parâmetros adicionais passados com este evento</param>
        private void ButtonDeleteKeyboard_Click(object sender, EventArgs e)
        {
            anyButtonPressed = true;

            string valueText = Value.Text ?? String.Empty;
            string newValue = valueText;

            if (valueText.Count() == 0) newValue = string.Empty;
            else newValue = newValue.Substring(0, valueText.Length > 0 ? valueText.Length - 1 : 0);

            Value.Text = newValue;
        }

        /// <summary>
        /// Adiciona/Retira o símbolo negativo
        /// </summary>
        /// <param name="sender">Objeto que despoletou o evento</param>
        /// <param name="e">Parâmetros adicionais passados com este evento</param>
        private void ButtonPlusNegativeKeyboard_Click(object sender, EventArgs e)
        {
            Task.Run(async () =>
            {
                await (sender as View).ChangeBackgroundColorTo(Colors.BaseSecondaryBackgroundColor, 100);
                await (sender as View).ChangeBackgroundColorTo(Color.Transparent, 100);
            });

            anyButtonPressed = true;

            string valueText = Value.Text ?? String.Empty;
            string newValue = valueText;

            if (valueText.Length > 0)
            {
                if (valueText[0] == '-') newValue = valueText.Substring(1, Value.Text.Length - 1);
                else newValue = "-" + newValue;
            }
            else
            {
                newValue = "-";
            }

            Value.Text = newValue;
        }

        /// <summary>
        /// Insere um ponto decimal ao valor
        /// </summary>
        /// <param name="sender">Objeto que despoletou o evento</param>
        /// <param name="e">Parâmetros adicionais passados com este evento</param>
        private void ButtonDotKeyboard_Click(object sender, EventArgs e)
        {
            Task.Run(async () =>
            {
                await (sender as View).ChangeBackgroundColorTo(Colors.BaseSecondaryBackgroundColor, 100);
                await (sender as View).ChangeBackgroundColorTo(Color.Transparent, 100);
            });

            anyButtonPressed = true;

            string valueText = Value.Text ?? String.Empty;
            string newValue = valueText;

            if (string.IsNullOrWhiteSpace(valueText)) newValue = "0.";
            else if (!valueText.Contains(".")) newValue += ".";

            Value.Text = newValue;
        }

        /// <summary>
        /// Evento chamado quando o utilizador escolhe alterar o valor atual, 
        /// escolhendo um valor no display da calculadora
        /// </summary>
        /// <param name="sender">Objeto que despoletou o evento</param>
        /// <param name="e">Parâmetros adicionais passados com este evento</param>
        private void ButtonKeyboard_Click(object sender, EventArgs e)
        {
            Task.Run(async () =>
            {
                await (sender as View).ChangeBackgroundColorTo(Colors.BaseSecondaryBackgroundColor, 100);
                await (sender as View).ChangeBackgroundColorTo(Color.Transparent, 100);
            });

            // Guarda o button pressionado
            Label buttonPressed = (sender as Grid).Children[0] as Label;

            // Se esta é a primeira vez que o utilizador pressionou um botão então
            // apaga o antigo valor e insere o novo
            if (!anyButtonPressed)
            {
                anyButtonPressed = true;
                Value.Text = buttonPressed.Text;
                return;
            }

            string valueText = Value.Text ?? String.Empty;
            string newValue = valueText;

            // Adiciona carater ao newValue
            if (string.IsNullOrWhiteSpace(Value.Text) || Value.Text == "0")
            {
                newValue = buttonPressed.Text;
            }
            else if (Value.Text == "-0")
            {
                newValue = "-" + buttonPressed.Text;
            }
            else if (valueText.Length < 7)
            {
                newValue += buttonPressed.Text;
            }

            // Evita que o valor atual fique algo como 0001, 00, etc.
            if (valueText == "0" || valueText == "-0")
                if (buttonPressed.Text == "0")
                    return;

            Value.Text = newValue;
        }
  
        /// <summary>
        /// Evento chamado quando o utilizador clica no botão Ok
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

            if(ViewModel.OnOk != null)
            {
                await ViewModel.OnOk();
            }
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
