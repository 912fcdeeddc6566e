/*
 * View model for labelling detected contours and for driving a neural network's training and
 * analysis through a NeuralControlModul. Selecting a history row parses its serialized meta info
 * into one bounding rectangle per contour. Selecting a rectangle by ROI index rebuilds the
 * category probabilities shown for it from _taggedRois. When the user picks a category, SetTag
 * writes a user tag into that contour's meta info, saves the row through the model and records the
 * choice in _taggedRois. Adding, removing and saving categories go to the model, and the list is
 * then reloaded from it; training progress comes back as TrainQuality.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Core.NeuralControl;
using Lib.Command;
using Lib.DbTools;
using Lib.ImageProcessing;
using Lib.StringConverters;
using Lib.SystemComponentModel;
using MainView.Controls.ReportControl;
using MainView.Helper;

namespace MainView.Controls.NeuralControl
{
    public class NeuralTrainerVM : InotifyBase
    {
        /// <summary>
        /// The single model instance behind every command. It is created in the constructor and
        /// shared by all handlers.
        /// </summary>
        NeuralControlModul _neuralControlModel = null;
        /// <summary>
        /// Tags chosen in this session, one entry per ROI index of the current history row. Cleared
        /// whenever a different row is selected.
        /// </summary>
        List<TaggedRoi> _taggedRois = null;
        public NeuralTrainerVM()
        {
            _taggedRois= new List<TaggedRoi>();
            SaveCategoryCommand = new RelayCommand(SaveCategory);
            AddNewCategoryCommand = new RelayCommand(AddNewCategory);
            RemoveCategoryCommand = new RelayCommand(RemoveCategory);
            CategoryChangedCommand = new RelayCommand(CategoryChanged);
            TrainNetworkCommand= new RelayCommand(TrainNetwork);
            AnalyzeCommand= new RelayCommand(Analyze);
            StopCommand = new RelayCommand(Stop);

            _neuralControlModel = new NeuralControlModul();
            _neuralControlModel.NetworkTrainingIsReady += OnNetworkTrainingIsReady;

            // Categories are filled from the model once here, and afterwards only by
            // ReloadCategories.
            foreach (var item in _neuralControlModel.GetCategories())
            {
                Categories.Add(item);
            }
        }

        public ObservableCollection<CategoryTag> Categories { get; set; } = new ObservableCollection<CategoryTag>();
        /// <summary>
        /// Holds one bounding rectangle per contour, in contour order, so an index into this list
        /// is also the contour index used by SetTag and SelectedRoiIndex.
        /// </summary>
        public ObservableCollection<System.Drawing.Rectangle> Rectangles { get; set; } = new ObservableCollection<System.Drawing.Rectangle>();


        Visibility _visibility = Visibility.Collapsed;
        public Visibility CtlVisibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
                NotifyPropertyChanged("CtlVisibility");
            }
        }


        int _selectedCatgeoryIndex = 0;
        public int SelectedCatgeoryIndex
        {
            get
            {
                return _selectedCatgeoryIndex;
            }
            set
            {
                _selectedCatgeoryIndex = value;
                // A valid category index marks that category with probability 100. The value -1,
                // as set by ResetCategories, leaves every category at zero.
                OnCategorySelected(value);
                NotifyPropertyChanged("SelectedCatgeoryIndex");
            }
        }

        private void OnCategorySelected(int categIdx)
        {
            // A negative index means no selection, so nothing is marked.
            if(categIdx>=0)
            {
                Categories[categIdx].Probability = 100;
            }
        }

        /// <summary>
        /// Tags one contour of the selected row with the category the user chose and persists it
        /// through the model.
        /// </summary>
        void SetTag(CategoryTag value, int selectedRoiIndex)
        {
            // Needs both a selected row and a selected contour. The value -1 is both the initial
            // state and the no-selection value.
            if (SelectedHistoryData == null || selectedRoiIndex < 0)
            {
                return;
            }

            // The chosen contour gets the category as the user's tag, saved to the detection's history row.
            var metaInfo = MetaInfoConverter.StringToMetaInfo(SelectedHistoryData.MetaInfoSerialized);
            var contour = metaInfo.Contours[selectedRoiIndex];
            contour.Tags = new List<Lib.Tagging.Tag> { new Lib.Tagging.Tag { ID = value.Name, Name = value.Name, Confidence = 100 } };
            contour.Tagger = Lib.Tagging.eTaggers.User;
            contour.Updated = DateTime.Now;
            // The edited meta info is serialized back into the row before UpdateTag, so the model
            // receives the new tag inside the row.
            SelectedHistoryData.MetaInfoSerialized = MetaInfoConverter.Metainfo2String(metaInfo);
            _neuralControlModel.UpdateTag(SelectedHistoryData, Lib.Tagging.eTaggers.User);
            // The local copy gets probability 100, so the display treats the user's choice as
            // certain. The CategoryTag held in Categories is left unchanged.
            value = new CategoryTag(value.CategoryIndex, value.Name, 100);

            // Keeps one entry per ROI: choosing again replaces its tags instead of adding a second
            // entry. For example, picking category 2 and then category 3 for ROI 0 leaves only 3.
            if (_taggedRois.Any(n => n.RoiIndex == selectedRoiIndex))
            {
                TaggedRoi tr = _taggedRois.First(n => n.RoiIndex == selectedRoiIndex);
                tr.Tags.Clear();
                tr.Tags.Add(value);
            }
            else
            {
                List<CategoryTag> tags = new List<CategoryTag> { value };
                _taggedRois.Add(new TaggedRoi(selectedRoiIndex, tags));

            }


        }

        int _selectedRoiIndex = -1;
        public int SelectedRoiIndex
        {
            get
            {
                return _selectedRoiIndex;
            }
            set
            {
                _selectedRoiIndex = value;
                // Selecting a ROI rebuilds the category probabilities shown for it.
                UpdateCategriesDisplay(value);
                NotifyPropertyChanged("SelectedRoiIndex");
            }
        }

        DataBase.Structures.HistoryData _selectedHistoryData;
        public DataBase.Structures.HistoryData SelectedHistoryData
        {
            get
            {
                return _selectedHistoryData;
            }
            set
            {
                _selectedHistoryData = value;
                OnSelectedDataChanged(value);
                NotifyPropertyChanged("SelectedHistoryData");
            }
        }

        private void OnSelectedDataChanged(DataBase.Structures.HistoryData value)
        {
            var mi = MetaInfoConverter.StringToMetaInfo(value?.MetaInfoSerialized);

            Rectangles.Clear();
            // Tags from the previous row are dropped, because ROI indexes refer to that row's
            // contours.
            _taggedRois.Clear();
            foreach (var item in mi.Contours)
            {
                System.Drawing.Rectangle? rect = Core.Wrapper.Statistics.GetBoundingRect(item.ContourPoints.ToArray());
                Rectangles.Add(rect.Value);
            }

            // Applies the current ROI index to the new row. Since _taggedRois was just cleared,
            // this resets every probability to zero.
            UpdateCategriesDisplay(this.SelectedRoiIndex);
        }

        private void ResetCategories()
        {
            foreach (var item in Categories)
            {
                item.Probability = 0;
            }
            // Goes through the property so the cleared selection is notified. The value -1 makes
            // OnCategorySelected do nothing.
            SelectedCatgeoryIndex = -1;
        }

        private void UpdateCategriesDisplay(int selectedRoiIndex)
        {
            ResetCategories();
            foreach (var item in _taggedRois)
            {
                if (item.RoiIndex == selectedRoiIndex)
                {
                    foreach (var tag in item.Tags)
                    {
                        // Skips tags whose category index is past the end of the list, for example
                        // after the list was reloaded with fewer categories.
                        if (tag.CategoryIndex < Categories.Count)
                        {
                            Categories[tag.CategoryIndex].Probability = tag.Probability;
                        }
                    }

                    var maxProb = item.Tags.Max(n => n.Probability);
                    var maxTag = item.Tags.First(n => n.Probability == maxProb);
                }
            }
        }

        BitmapSource _mainImage = null;
        public BitmapSource MainImage
        {
            get
            {
                return _mainImage;
            }
            set
            {
                _mainImage = value;
                NotifyPropertyChanged(nameof(MainImage));
            }
        }


        public ICommand AddNewCategoryCommand { get; set; }
        public void AddNewCategory(object parameters)
        {
            // Ignores non-string parameters and empty names.
            if (parameters is string name && name != string.Empty)
            {
                _neuralControlModel.AddNewCategory(name);
                ReloadCategories();
            }
        }

        public ICommand RemoveCategoryCommand { get; set; }
        public void RemoveCategory(object parameters)
        {
            if (parameters is CategoryTag category)
            {
                _neuralControlModel.RemoveCategory(category);
                ReloadCategories();
            }
        }

        public ICommand SaveCategoryCommand { get; set; }
        public void SaveCategory(object parameters)
        {
            if (parameters is CategoryTag category)
            {
                _neuralControlModel.SaveCategory(category);
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the model after each add or remove.
        /// </summary>
        private void ReloadCategories()
        {
            Categories.Clear();
            _neuralControlModel.GetCategories().ForEach(Categories.Add);
        }

        double _trainQuality;
        public double TrainQuality
        {
            get
            {
                return _trainQuality;
            }
            set
            {
                _trainQuality = value;
                NotifyPropertyChanged("TrainQuality");
            }
        }

        private void OnNetworkTrainingIsReady(object sender, Core.NeuralControl.Structures.TrainOneIsReadyEventArgs e)
        {
            // The Delta of the training-ready event is shown as the training quality.
            TrainQuality = e.Delta;
        }

        #region Commands

        public ICommand CategoryChangedCommand { get; set; }

        public void CategoryChanged(object parameters)
        {
            try
            {
                // The parameter must be a boxed int category index; any other type is ignored.
                if(parameters is int)
                {
                    int paramValue = (int)parameters;
                    // Errors here, such as an index outside Categories or outside the contour
                    // list, are passed to the shared error handler.
                    SetTag(Categories[paramValue], this.SelectedRoiIndex);
                }
            }
            catch(Exception ex)
            {
                Exceptions.ErrorHandler.Handle(ex, true);
            }
        }


        public ICommand TrainNetworkCommand { get; set; }

        public void TrainNetwork(object parameters)
        {
            try
            {
                _neuralControlModel.StartTrain();

            }
            catch (Exception ex)
            {
                Exceptions.ErrorHandler.Handle(ex, true);
            }
        }
        public ICommand AnalyzeCommand { get; set; }
        public void Analyze(object parameters)
        {
            try
            {
                // Errors are written only to the console here, while TrainNetwork passes them to
                // the error handler.
                _neuralControlModel.StartAnalysis();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public ICommand StopCommand { get; set; }


        public void Stop(object parameters)
        {
            try
            {
                _neuralControlModel.StopAnalysis();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        #endregion Commands
    }
}
