using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/Dialogs/ProgressDialogView.xaml")]
    public partial class ProgressDialogView : PopupPage
    {
        /// <summary>
        /// Obtiene el <see cref="ProgressDialogViewModel" />.
        /// </summary>
        /// <value>The <see cref="ProgressDialogViewModel" />.</value>
        public ProgressDialogViewModel ViewModel => (BindingContext as ProgressDialogViewModel);

        /// <summary>
        /// Obtiene la animación del objeto <see cref="ProgressBar"/>.
        /// </summary>
        /// <value>La animación del objeto <see cref="ProgressBar"/>.</value>
        public Animation ProgressAnimation { get; }

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ProgressDialogView" />.
		/// </summary>
		public ProgressDialogView()
		{
			InitializeComponent();
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
            ProgressAnimation = new Animation((double t) =>
            {
                t--;
                ViewModel.Progress = Math.Abs(t);
                ProgressBar.ScaleX = (t > 0 ? 1 : -1);
                if(ViewModel.Indeterminate == false)
                    ProgressBar.ScaleX = 1;
            }, 0, 2);
		}

        /// <summary>
        /// Destructor de la vista.
        /// </summary>
        ~ProgressDialogView()
        {
            if (this.ViewModel != null)
                this.ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Se ejecuta cuando cambia el contexto de la vista.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
                this.StartOrStopAnimation();
            }
        }

        /// <summary>
        /// Se ejecuta cuando se modifica una propiedad del contexto actual.
        /// </summary>
        /// <param name="sender">El objeto que dispara el evento.</param>
        /// <param name="e">Los datos del evento.</param>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.ViewModel.Indeterminate))
                this.StartOrStopAnimation();
        }

        /// <summary>
        /// Inicia o interrumpe la animación de la barra de progreso en caso de que sea necesario.
        /// </summary>
        private void StartOrStopAnimation()
        {
            IoC.Instance.Resolve<IDispatcherService>()?.ExecuteOnUiThreadAsync(() =>
            {
                if (this.AnimationIsRunning(nameof(ProgressAnimation)) && this.ViewModel.Indeterminate == false)
                {
                    this.AbortAnimation(nameof(ProgressAnimation));
                    ProgressBar.ScaleX = 1;
                }
                else if (!this.AnimationIsRunning(nameof(ProgressAnimation)) && this.ViewModel.Indeterminate == true)
                {
                    this.ProgressAnimation.Commit(this, nameof(ProgressAnimation), 16, 1000, Easing.Linear, repeat: () => true);
                }
            });
        }

        /// <summary>
        /// Se ejecuta cuando se presiona el botón de cancelar la operación.
        /// </summary>
        /// <param name="sender">El objeto que dispara el evento.</param>
        /// <param name="e">Los datos del evento.</param>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is VisualElement view) view.IsVisible = false;
            Task.Run(() =>
            {
                if (this.ViewModel?.Operation != null)
                    this.ViewModel.Operation.IsCanceled = true;
            });
        }
	}
}
