/*
 * Drives a help dialog: it builds the category and topic lists from a HelpModel, keeps a search
 * list that refills each time the search text changes, and switches between the topic list and one
 * parsed topic. UI commands call TopicSelectedClicked, BackButtonClicked and ExecuteCloseDialog,
 * or clear the search. A ShowHelpTopicEvent opens the dialog on a given topic and hides the global
 * modal. Closing reshows that modal if the event asked for it, and ExecuteCloseDialog then runs
 * the event's callback and drops it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using JaldeRix.Commands;
using VelriBex;
using EVRONO;

namespace EVRONO
{
    public class HelpViewModel : ViewModelBase
    {
        #region Private Members
        private HelpModel helpModel;
        private bool showIndividualTopic;
        private bool showSearchResults;
        private bool showDialog;
        /// <summary>
        /// Set by ShowHelpTopicEvent, and read and reset when ShowDialog turns false, so the global
        /// modal is reshown at most once per opening.
        /// </summary>
        private bool showGlobalModalOnClose;
        /// <summary>
        /// Callback from the latest ShowHelpTopicEvent. ExecuteCloseDialog invokes and clears it,
        /// but HideAllDialogsEvent closes the dialog without calling it.
        /// </summary>
        private Action dialogClosedAction;
        #endregion Private Members

        #region Constructors
        public HelpViewModel()
        {
            helpModel = new HelpModel(new ResourceHelpTopicManager(), new StandardHelpTopicStyleManager());

            LoadHelpCategoryData();
            // SearchList must exist before the SearchText setter runs, because Search clears and
            // refills it.
            this.SearchList = new ObservableCollection<HelpTopicViewModel>();
            DialogClosed = new DelegateCommand((o) => ExecuteCloseDialog(o), (o) => true);
            TopicSelectedCommand = new DelegateCommand((o) => TopicSelectedClicked(o), (o) => true);
            SeeAllTopicsCommand = new DelegateCommand((o) => BackButtonClicked(o), (o) => true);

            ClearSearchCommand = new DelegateCommand((o) =>
            {
                SearchText = string.Empty;
            }, (o) => true);

            PritaraEventManager.GetInstance().HandleEvent<ShowHelpTopicEvent>((o) =>
            {
                // If no topic has this ID, topic is null and the dialog opens on the category list
                // instead.
                var topic = this.helpModel.FindTopicByID(o.TopicID);
                dialogClosedAction = o.DialogClosedAction;
                showGlobalModalOnClose = o.ShowGlobalModalOnClose;
                // Setting ShowDialog to true resets ShowIndividualTopic, so the topic selection
                // has to come after this line or it would be hidden again.
                ShowDialog = true;
                if (topic != null)
                {
                    this.TopicSelectedClicked(new HelpTopicViewModel(topic));
                }

                // Hides the global modal while help is open. The ShowDialog setter reshows it on
                // close only when ShowGlobalModalOnClose was true.
                PritaraEventManager.GetInstance().FireEvent<ModalDialogEvent>(new ModalDialogEvent() { Show = false });
            });

            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>((payload) =>
            {
                // Cleared before ShowDialog is set to false so that the setter does not reshow the
                // global modal.
                this.showGlobalModalOnClose = false;
                this.ShowDialog = false;
            });
        }

        /// <summary>
        /// Opens directly on one topic. helpTopicToShow must not be null, since
        /// TopicSelectedClicked reads its ID.
        /// </summary>
        public HelpViewModel(HelpTopicViewModel helpTopicToShow)
            : this()
        {
            this.SelectedTopic = helpTopicToShow;
            this.TopicSelectedClicked(helpTopicToShow);
        }
        #endregion Constructors

        #region ICommands

        public ICommand TopicSelectedCommand { get; set; }
        public ICommand SeeAllTopicsCommand { get; set; }

        public ICommand ClearSearchCommand { get; set; }
        public ICommand DialogClosed { get; set; }

        #endregion ICommands

        #region Properties
        public bool ShowDialog
        {
            get
            {
                return this.showDialog;
            }

            set
            {
                this.showDialog = value;
                this.NotifyPropertyChanged("ShowDialog");
                // Opening always starts at the topic list. Closing fires the modal event only when
                // the flag is set, and then clears the flag.
                if (this.showDialog)
                {
                    ShowIndividualTopic = false;
                }
                else
                {
                    if (showGlobalModalOnClose)
                    {
                        PritaraEventManager.GetInstance().FireEvent<ModalDialogEvent>(new ModalDialogEvent() { Show = true });
                    }
                    this.showGlobalModalOnClose = false;
                }
            }
        }
        public ObservableCollection<HelpCategoryViewModel> Categories { get; set; }

        public ObservableCollection<HelpTopicViewModel> SearchList { get; set; }

        public bool ShowSearchResults
        {
            get
            {
                return this.showSearchResults;
            }

            set
            {
                this.showSearchResults = value;
                this.NotifyPropertyChanged("ShowSearchResults");
            }
        }

        public HelpTopicViewModel SelectedTopic { get; set; }

        public string DialogTitle
        {
            get
            {   
                // The resource title is used unless a topic is shown, in which case SelectedTopic
                // must be set.
                if(!this.showIndividualTopic )
                {
                    return Windows.Resource.HELP_TITLE;
                }

                return SelectedTopic.Title;
            }
        }


        public string SearchText
        {
            get
            {
                return searchText;
            }

            set
            {
                this.searchText = value;
                Search(searchText);
                // The value must not be null. For example, "ab" shows the results, and the empty
                // string from ClearSearchCommand hides them after Search("") has rebuilt the list.
                ShowSearchResults = this.searchText.Length > 0;
                this.NotifyPropertyChanged("SearchText");
            }
        }

        public bool ShowIndividualTopic
        {
            get
            {
                return this.showIndividualTopic;
            }

            set
            {
                this.showIndividualTopic = value;
                this.NotifyPropertyChanged("ShowIndividualTopic");
                // SelectedTopic and DialogTitle raise no notifications of their own, so this
                // setter raises them for the view.
                this.NotifyPropertyChanged("SelectedTopic");
                this.NotifyPropertyChanged("DialogTitle");
            }
        }



        public FrameworkElement TopicInfo { get; set; }

        #endregion Properties

        #region Public Methods
        public void TopicSelectedClicked(object o)
        {
            // o must be a HelpTopicViewModel. Any other value leaves SelectedTopic null and fails
            // when its ID is read below.
            this.SelectedTopic = o as HelpTopicViewModel;
            ShowIndividualTopic = true;

            // Only the first item of the returned tuple is kept. TopicInfo is an auto-property, so
            // its change is announced by hand.
            var topicInfoResult =helpModel.LoadAndParseHelpTopic(SelectedTopic.ID);
            this.TopicInfo = topicInfoResult.Item1;
            NotifyPropertyChanged("TopicInfo");
        }

        public void BackButtonClicked(object o)
        {
            ShowIndividualTopic = false;
        }

        private string searchText = string.Empty;

        public void Search(string searchparam )
        {
            // The list is rebuilt from scratch on each call, so it holds only the matches for the
            // latest text.
            SearchList.Clear();
            var topics = helpModel.SearchTopics(searchparam);
            foreach ( var topic in topics)
            {
                this.SearchList.Add(new HelpTopicViewModel(topic));
            }
            
        }
        #endregion Public Methods

        #region Internals

        internal void ExecuteCloseDialog(object o)
        {
            // The dialog is hidden first, so any global modal event fires before the caller's
            // callback runs.
            this.ShowDialog = false;
            if (dialogClosedAction != null)
            {
                dialogClosedAction();
            }

            dialogClosedAction = null;
        }
        private void LoadHelpCategoryData()
        {
            this.Categories = new ObservableCollection<HelpCategoryViewModel>();


            var topicsByCategory = helpModel.GetCategoriesInfo();

            foreach (var category in topicsByCategory)
            {
                // Each category becomes one view model that holds its topics in the order the
                // model returns them.
                var helpCatViewModel = new HelpCategoryViewModel() { Title = category.Name };
                this.Categories.Add(helpCatViewModel);

                foreach ( var topic in category.TopicInfo)
                {
                    helpCatViewModel.Topics.Add(new HelpTopicViewModel(topic));
                }    
            }
        }

        #endregion Internals
    }
}
