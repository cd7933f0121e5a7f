/*
 * Simple view models for the help browser: a category holds a title and an observable list of
 * topics, and each topic holds a title, ID and keyword list, either copied from a HelpModel.Topic
 * or filled in later.
 */
using JaldeRix.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using VelriBex;
using System.Security.Cryptography;
using EVRONO.Windows;

namespace EVRONO
{
    public class HelpCategoryViewModel
    {
        public HelpCategoryViewModel()
        {
            Topics = new ObservableCollection<HelpTopicViewModel>();
        }

        public string Title { get; set; }

        public ObservableCollection<HelpTopicViewModel> Topics { get; set; }
    }

    public class HelpTopicViewModel
    {
        public HelpTopicViewModel()
        {
            Keywords = new List<string>();
        }

        public HelpTopicViewModel(HelpModel.Topic topicModel)
        {
            this.Title = topicModel.TopicTitle;
            this.ID = topicModel.TopicID;
            // The keyword list is shared with the model rather than copied, so changes made
            // through either are seen by both.
            this.Keywords = topicModel.Keywords;
        }

        public string Title { get; set; }

        public string ID { get; set; }

        public List<string> Keywords { get; set; }
    }

}
