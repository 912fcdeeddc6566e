/*
 * Holds a category index and name, plus either a description or a probability depending on the
 * constructor used. Only Probability raises PropertyChanged, so bindings refresh when a new
 * probability arrives but not when the index, name or description changes.
 */
namespace Lib.ImageProcessing {
	/// <summary>A category of the neural network, with a description or a probability.</summary>
	public class CategoryTag : Lib.SystemComponentModel.InotifyBase {
		public CategoryTag(int categoryIndex, string name, string description) {
			CategoryIndex = categoryIndex;
			Name = name;
			Description = description;
		}

		public CategoryTag(int categoryIndex, string name, float probability) {
			CategoryIndex = categoryIndex;
			Name = name;
			Probability = probability;
		}

		public int CategoryIndex { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		float _probability;
		public float Probability {
			get { return _probability; }
			set {
				_probability = value;
				NotifyPropertyChanged();
			}
		}
	}
}
