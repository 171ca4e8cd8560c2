/*
 * Lists the active tasks from the shared TaskManager and runs one when its row is tapped. Each
 * time the page appears, the collection is emptied and refilled, and a tap passes the tapped item
 * to TaskManager.Instance.Execute.
 */
namespace trackingapp_appxam.Views {
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using trackingapp_appxam.Tasks;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage {

        public ObservableCollection<TaskInstance> TodoCollection { get; } = new ObservableCollection<TaskInstance>();

        public HomePage() {
            InitializeComponent();

            todoListView.ItemTapped += async (sender, e) => {
                await OnTodoItemClicked(sender, e);
            };
        }

        private Task OnTodoItemClicked(object sender, ItemTappedEventArgs e) {
            // Assumes every list item is a TaskInstance; any other item type throws
            // InvalidCastException.
            TaskInstance t = (TaskInstance) e.Item;
            return TaskManager.Instance.Execute(t);
        }

        protected override void OnAppearing() {
            UpdateTodoListIfNeeded();
            base.OnAppearing();
        }

        /// <summary>
        /// OnAppearing does not await this, so the page finishes appearing before the refill
        /// completes.
        /// </summary>
        private async void UpdateTodoListIfNeeded() {
            var newTasks = await TaskManager.Instance.GetActiveTasks();
            TodoCollection.Clear();
            foreach (var t in newTasks) {
                TodoCollection.Add(t);
            }
        }
    }
}
