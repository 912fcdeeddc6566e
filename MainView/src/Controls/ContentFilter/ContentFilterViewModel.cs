/*
 * Builds the tag choices for a content filter and reports the selected tag and a confidence
 * threshold to TagSelectedEvent subscribers. Choosing a tag or changing the confidence both raise
 * that event, and each confidence change is also saved to the software settings. UpdateControl
 * rebuilds the list from the tagger with an "Any" entry first and resets the selection to it.
 */
using Core.CoreInterface;
using Lib.Command;
using Lib.SystemComponentModel;
using Lib.Tagging;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace MainView.Controls.ContentFilter
{
    public class ContentFilterViewModel : InotifyBase
    {
        #region Event Handlers
        public event EventHandler<SelectedTagArgs> TagSelectedEvent;
        #endregion

        private Tag _selectedTag;
        private double _confidence;

        public ICommand MouseLeaveCommand { get; set; }
        private List<Tag> _tagItems = new List<Tag>();

        //Constructor method
        public ContentFilterViewModel()
        {
            MouseLeaveCommand = new RelayCommand(MouseLeave);

            // Since _confidence starts at 0, a stored 0 makes the setter skip; no handler can be
            // attached yet, so events raised during construction go unheard.
            Confidence = CoreStatic.SoftwareSettings.MinFilterTagConfidencePerc.Value;

            UpdateControl();
        }

        //Methods
        public void UpdateControl()
        {
            try
            {
                var tagIds = CoreStatic.Tagger.GetTagIds();
                var tagItems = new List<Tag>();
               
                // The null ID means no tag filter, the same TagId subscribers get when SelectedTag
                // itself is null.
                var none = new Tag() { ID = null, Name = "Any" };
                tagItems.Add(none);

                foreach (var tagId in tagIds)
                {
                    tagItems.Add(new Tag() { ID = tagId, Name = TagMapping.GetName(tagId) });
                }
                TagItems = tagItems;

                //Select default value
                SelectedTag = none;
            }
            catch (Exception e)
            {
                Exceptions.ErrorHandler.Handle(e, false);
            }
        }

        public void MouseLeave(object parameters)
        {
        }

        public List<Tag> TagItems
        {
            get => _tagItems;
            set
            {
                _tagItems = value;
                NotifyPropertyChanged(nameof(TagItems));
            }
        }

        public Tag SelectedTag
        {
            get => _selectedTag;
            set
            {
                // Every assignment raises TagSelectedEvent, even for the same tag, carrying the
                // current Confidence.
                _selectedTag = value;
                CallUpdateEvent();
                NotifyPropertyChanged(nameof(SelectedTag));
            }
        }

        private void CallUpdateEvent()
        {
            //call the user-set event
            TagSelectedEvent?.Invoke(this, new SelectedTagArgs() { Confidence = Confidence, TagId = SelectedTag == null? null: SelectedTag.ID});
        }

        public double Confidence
        {
            get => _confidence;
            set
            {
                // Repeated values are skipped, so rebinding the same number neither saves nor
                // raises the event; the field is set first so the saved setting and event both
                // carry the new value.
                if (Confidence != value)
                {
                    _confidence = value;
                    CoreStatic.SoftwareSettings.MinFilterTagConfidencePerc.Value = value;
                    CoreStatic.SoftwareSettings.MinFilterTagConfidencePerc.Save();
                    
                    CallUpdateEvent();

                    NotifyPropertyChanged(nameof(Confidence));

                }
            }
        }
    }

    public class SelectedTagArgs : EventArgs
    {
        public string TagId { get; set; }
        public double Confidence { get; set; }
    }
}
