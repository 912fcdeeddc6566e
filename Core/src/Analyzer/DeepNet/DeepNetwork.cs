using Core.CoreInterface;
using Core.Image;
using DataBase.SoftwareDataBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Core.Analyzer.DeepNet
{
    /// <summary>
    /// The network that tags detected regions: the region scaled to InputSize x InputSize gray pixels, one hidden
    /// tanh layer and softmax outputs, one per tag category of the annTags table. It learns by gradient steps
    /// on one-hot responses; its weights are kept in the settings folder. Untrained, it predicts zero confidences.
    /// </summary>
    public class DeepNetwork
    {
        /// <summary>
        /// pixels must hold size * size bytes; GetInput passes InputCount. A false result makes
        /// GetInput return null.
        /// </summary>
        [DllImport("Imaging.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool ExtractGrayRegion(IntPtr mat, int x, int y, int width, int height, int size, [Out] byte[] pixels);

        #region private
        private const int InputSize = 16;
        /// <summary>
        /// 16 * 16 = 256 inputs, one per gray pixel of the scaled region.
        /// </summary>
        private const int InputCount = InputSize * InputSize;
        private const int HiddenCount = 32;
        private const float LearningRate = 0.05f;
        private const string WeightsFileName = "deepnet.weights";

        private string _weightsFile;
        // null until trained or loaded
        private float[][] _hiddenWeights;
        private float[] _hiddenBias;
        private float[][] _outputWeights;
        private float[] _outputBias;
        // Counts the loads and trainings of all networks: one loaded before the last of them is out of date.
        private static int _changeCount;
        /// <summary>
        /// -1 never matches the counter, so IsLoaded is false until LoadNetwork or Train sets this.
        /// </summary>
        private int _loadedChange = -1;
        #endregion

        #region public
        /// <summary>
        /// Loaded, and no network was trained nor loaded with other categories since.
        /// </summary>
        public bool IsLoaded => _loadedChange == _changeCount;

        /// <summary>
        /// Tag categories in the order of the Predict output.
        /// </summary>
        public List<string> Categories { get; private set; } = new List<string>();
        #endregion

        /// <summary>
        /// Reads the categories from the annTags table and the weights trained for them, if any.
        /// The network is small enough for one thread, so cpuThreads is not needed.
        /// </summary>
        public void LoadNetwork(int cpuThreads)
        {
            var annTags = new AnnTagsStorage(new SoftwareDataBase(CoreStatic.SettingsFolder).AnnTagsTable);
            // Output index k is the k-th category by CategoryIndex. The weights file stores these
            // names, so reordering them makes LoadWeights discard the weights.
            Categories = annTags.GetAll().OrderBy(n => n.CategoryIndex).Select(n => n.Name).ToList();
            _weightsFile = Path.Combine(CoreStatic.SettingsFolder, WeightsFileName);
            LoadWeights();
            // This instance is now current. A later load or training of any other network makes
            // its IsLoaded false.
            _loadedChange = Interlocked.Increment(ref _changeCount);
        }

        public void UnLoadNetwork()
        {
            _hiddenWeights = null;
            _hiddenBias = null;
            _outputWeights = null;
            _outputBias = null;
            // Categories are kept. Only the weights and the loaded mark are cleared.
            _loadedChange = -1;
        }

        public List<string> GetCategories()
        {
            // A copy, so callers cannot change the network's own list.
            return new List<string>(Categories);
        }

        /// <summary>
        /// One confidence 0..1 per category for the region roi of the image.
        /// </summary>
        public float[] Predict(CVImage image, Rectangle roi)
        {
            // All zeros when untrained or when the region cannot be read. The length is always
            // Categories.Count.
            float[] response = new float[Categories.Count];
            float[] input = GetInput(image, roi);
            if (_hiddenWeights == null || input == null)
            {
                return response;
            }

            float[] hidden = new float[HiddenCount];
            Forward(input, hidden, response);
            return response;
        }

        /// <summary>
        /// One gradient step towards the expected response (one-hot, as made by ResponseConverter.ToResponse)
        /// for the region roi of the image; the weights are saved. Returns the step's error (cross entropy before the step).
        /// </summary>
        public double Train(CVImage image, Rectangle roi, float[] expectedResponse)
        {
            // A length mismatch would index past the output arrays. With no categories there is
            // nothing to learn.
            if (expectedResponse.Length != Categories.Count || Categories.Count == 0)
            {
                throw new ArgumentException("The response does not fit the categories of the network.");
            }
            float[] input = GetInput(image, roi);
            if (input == null)
            {
                throw new ArgumentException("The region lies outside the image.");
            }
            if (_hiddenWeights == null)
            {
                // The first training starts from the seeded random weights of CreateWeights.
                CreateWeights();
            }

            float[] hidden = new float[HiddenCount];
            float[] output = new float[Categories.Count];
            Forward(input, hidden, output);

            double error = 0.0;
            float[] outputDelta = new float[output.Length];
            for (int k = 0; k < output.Length; k++)
            {
                // For softmax with cross entropy, output minus expected is the gradient of the
                // error with respect to each output sum.
                outputDelta[k] = output[k] - expectedResponse[k];
                // The clamp keeps Log finite when a probability underflows to 0. log(1e-7) is
                // about -16.1, so one category adds at most about 16.1.
                error -= expectedResponse[k] * Math.Log(Math.Max(output[k], 1e-7f));
            }

            // The hidden layer is updated first because hiddenDelta needs the output weights from
            // before this step.
            for (int j = 0; j < HiddenCount; j++)
            {
                float hiddenDelta = 0.0f;
                for (int k = 0; k < output.Length; k++)
                {
                    hiddenDelta += _outputWeights[k][j] * outputDelta[k];
                }
                // The tanh derivative is 1 - tanh², and hidden already holds the tanh values.
                hiddenDelta *= 1.0f - hidden[j] * hidden[j];

                for (int i = 0; i < InputCount; i++)
                {
                    _hiddenWeights[j][i] -= LearningRate * hiddenDelta * input[i];
                }
                _hiddenBias[j] -= LearningRate * hiddenDelta;
            }

            for (int k = 0; k < output.Length; k++)
            {
                for (int j = 0; j < HiddenCount; j++)
                {
                    _outputWeights[k][j] -= LearningRate * outputDelta[k] * hidden[j];
                }
                _outputBias[k] -= LearningRate * outputDelta[k];
            }

            // Every step rewrites the whole weights file.
            SaveWeights();
            // A trained network counts as loaded and current, as after LoadNetwork.
            _loadedChange = Interlocked.Increment(ref _changeCount);
            return error;
        }

        #region Network
        private float[] GetInput(CVImage image, Rectangle roi)
        {
            byte[] pixels = new byte[InputCount];
            if (image == null || image.MatPtr == IntPtr.Zero ||
                !ExtractGrayRegion(image.MatPtr, roi.X, roi.Y, roi.Width, roi.Height, InputSize, pixels))
            {
                return null;
            }
            // Maps 0..255 to -0.5..0.5. For example, 0 gives -0.5, 255 gives 0.5 and 128 gives
            // about 0.002.
            return pixels.Select(n => n / 255.0f - 0.5f).ToArray();
        }

        private void Forward(float[] input, float[] hidden, float[] output)
        {
            for (int j = 0; j < HiddenCount; j++)
            {
                float sum = _hiddenBias[j];
                for (int i = 0; i < InputCount; i++)
                {
                    sum += _hiddenWeights[j][i] * input[i];
                }
                hidden[j] = (float)Math.Tanh(sum);
            }

            // Subtracting the largest sum before Exp keeps every term at most 1, so Exp cannot
            // overflow; the softmax result is unchanged.
            float max = float.MinValue;
            for (int k = 0; k < output.Length; k++)
            {
                float sum = _outputBias[k];
                for (int j = 0; j < HiddenCount; j++)
                {
                    sum += _outputWeights[k][j] * hidden[j];
                }
                output[k] = sum;
                max = Math.Max(max, sum);
            }

            // The largest sum contributes exp(0) = 1, so total is at least 1 and the division is
            // defined.
            float total = 0.0f;
            for (int k = 0; k < output.Length; k++)
            {
                output[k] = (float)Math.Exp(output[k] - max);
                total += output[k];
            }
            for (int k = 0; k < output.Length; k++)
            {
                output[k] /= total;
            }
        }

        private void CreateWeights()
        {
            // The fixed seed gives every untrained network the same starting weights.
            Random random = new Random(0);
            _hiddenWeights = CreateLayer(HiddenCount, InputCount, random);
            _hiddenBias = new float[HiddenCount];
            _outputWeights = CreateLayer(Categories.Count, HiddenCount, random);
            _outputBias = new float[Categories.Count];
        }

        private static float[][] CreateLayer(int count, int inputCount, Random random)
        {
            // Glorot uniform range. For the hidden layer it is sqrt(6 / (32 + 256)), about 0.144.
            // For 4 categories the output layer gets sqrt(6 / 36), about 0.408.
            float limit = (float)Math.Sqrt(6.0 / (count + inputCount));
            float[][] layer = new float[count][];
            for (int n = 0; n < count; n++)
            {
                layer[n] = new float[inputCount];
                for (int i = 0; i < inputCount; i++)
                {
                    layer[n][i] = (float)(random.NextDouble() * 2.0 - 1.0) * limit;
                }
            }
            return layer;
        }
        #endregion

        #region Weights file
        private void SaveWeights()
        {
            // Writing to a temporary file first leaves the previous weights file whole if writing
            // stops midway.
            string tempFile = _weightsFile + ".tmp";
            using (BinaryWriter writer = new BinaryWriter(File.Create(tempFile)))
            {
                // Layout: input count, hidden count, category count, the names, then floats as
                // hidden weights row by row, hidden bias, output weights, output bias. LoadWeights
                // reads the same order.
                writer.Write(InputCount);
                writer.Write(HiddenCount);
                writer.Write(Categories.Count);
                Categories.ForEach(writer.Write);
                foreach (float[] values in _hiddenWeights.Append(_hiddenBias).Concat(_outputWeights).Append(_outputBias))
                {
                    Array.ForEach(values, writer.Write);
                }
            }
            // The overwrite flag replaces an existing weights file.
            File.Move(tempFile, _weightsFile, true);
        }

        /// <summary>
        /// Takes the saved weights if they were trained for the same categories; otherwise the network stays untrained.
        /// </summary>
        private void LoadWeights()
        {
            // Starting untrained means every early return below leaves the network without
            // weights.
            UnLoadNetwork();
            if (!File.Exists(_weightsFile))
            {
                return;
            }

            using (BinaryReader reader = new BinaryReader(File.OpenRead(_weightsFile)))
            {
                // If the input count differs, the hidden count is not read. Either mismatch keeps
                // the network untrained.
                if (reader.ReadInt32() != InputCount || reader.ReadInt32() != HiddenCount)
                {
                    return;
                }
                int count = reader.ReadInt32();
                List<string> categories = new List<string>();
                for (int k = 0; k < count; k++)
                {
                    categories.Add(reader.ReadString());
                }
                // Names and order must match exactly. Added, removed or reordered tag categories
                // drop the saved weights.
                if (!categories.SequenceEqual(Categories))
                {
                    return;
                }

                // This allocates arrays of the right shapes. The random values are overwritten by
                // the file's floats.
                CreateWeights();
                foreach (float[] values in _hiddenWeights.Append(_hiddenBias).Concat(_outputWeights).Append(_outputBias))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = reader.ReadSingle();
                    }
                }
            }
        }
        #endregion
    }
}
