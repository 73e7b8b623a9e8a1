/*
 * Wraps a native model library reached through P/Invoke, giving managed methods that create,
 * train, query, save, load and inspect models keyed by string ids. Most wrappers take one
 * process-wide semaphore around each native call, so only one thread is inside the library at a
 * time. Native arrays and strings are then copied into managed arrays before the native block goes
 * back to its matching free function. A managed id list mirrors the library's models and is
 * updated on create, remove and load, which drives the ModelsChanged event. Feature selection
 * results are reshaped into per-label sensor ranges that start at the IDLE label's means.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace CytaZo.Pipeline
{
    public static class MLModelDLL
    {
        /// <summary>
        /// Used as the library name by every DllImport in DLL; attribute arguments must be
        /// compile-time constants, so this has to stay const.
        /// </summary>
        public const string ML_DLL_NAME = "MLModelLibrary.dll";
        public static string EditorDllDirectory;
        /// <summary>
        /// Raised through ModelChangedCall: true after a successful create, false when a removal
        /// leaves the managed list empty, and after a load whether the rebuilt list has entries.
        /// </summary>
        public static event Action<bool> ModelsChanged;
        #region DLL Structures
        /// <summary>
        /// Mirrors the native integer codes. Failure is 0, so a ReturnCode field left at its
        /// default reads as Failure, not Success.
        /// </summary>
        public enum ReturnCode : int
        {
            NotImplementedError = -1,

            Failure = 0,
            Success = 1,

            UnknownError = 2,

            IoError = 3,
            ModelNotInitialisedError = 4,

            InvalidInputError = 5,
            InvalidMetadataError = 6,
            EncryptionError = 7,
            DecryptionError = 8,

            FileCorruptionError = 9,

            FeatureSelectionLabelError = 10,
            LabelNotFoundError = 11,

            ModelNotTrainedError = 12,
            NoModelOutputError = 13
        }

        //! Wrapper struct containing a list of model descriptions(as opaque null-terminated strings) and the length  
        public struct ModelList
        {
            /// <summary>
            /// Ids points to IdsLength native string pointers; GetModelList copies them before
            /// handing the struct back to freeModelList.
            /// </summary>
            public readonly IntPtr Ids; // String List
            public readonly int IdsLength;
        }

        /// <summary>
        /// Same pointer-array layout as ModelList, read by GetModelBindings and released with
        /// freeBindingList.
        /// </summary>
        public struct BindingList
        {
            public readonly IntPtr BindingIds;
            public readonly int IdsLength;
        }

        //! Wrapper struct containing the return code of the query function and a
        //! list of the output values and labels if applicable
        public struct ModelOutput
        {
            public readonly ReturnCode ReturnCode; ///< Return code of the query(see ::queryModel)
            public readonly IntPtr OutputValues;   ///< Model output values, returned in the best match   order.
                                          ///< Indices 0 through CoreParams::outputDim stores the
                                          ///< centroid of the best matched node and the remaining
                                          ///< elements store the labels.
            public readonly int OutputValuesLength;           ///< Length of OutputValues array
            public readonly IntPtr Labels;                    ///< Can be considered null separated array of labels
            public readonly int LabelsLength;                 ///< Length of labels array
        }

        /// <summary>
        /// Managed copy built by QueryModel; on any failure both arrays are empty rather than null.
        /// </summary>
        public struct QueryOutput
        {
            public ReturnCode ReturnCode;
            public string[] Labels;
            public float[] OutputValues;
        }

        /// <summary>
        /// Returned by value from getModelParams, so field order must match the native struct.
        /// </summary>
        public struct ParameterResult
        {
            public readonly ReturnCode Code;
            public readonly Parameters Parameters;
        }

        /// <summary>
        /// Marshalled by value, so field order is the native layout. Labels, FeaturesLength,
        /// Features and FeatureMeans each hold LabelsLength entries, and each FeatureMeans entry
        /// points to InputDim floats.
        /// </summary>
        public struct SelectFeaturesResult
        {
            public readonly ReturnCode Code;
            public readonly int LabelsLength;
            public readonly int InputDim;
            public readonly IntPtr Labels;      //< Array of Labels
            public readonly IntPtr FeaturesLength;   //< Array of Features Length
            public readonly IntPtr Features;         //< Array of Array of Feature indices
            public readonly IntPtr FeatureMeans;
        }
        #endregion

        #region C++ Structs

        /// <summary>
        /// Passed by value to setModelParams and read back inside ParameterResult, so the order and
        /// types of these fields form the native layout.
        /// </summary>
        [Serializable]
        public struct Parameters
        {

            public int MaximumNeurons;

            public int InsertNeuronThreshold;

            public int EpochSize;

            public int EdgeMaxAge;

            public float WinnerAdjustment;

            public float NeighbourAdjustment;

            public float WinnerErrorDecrease;

            public float NeighbourErrorDecrease;

            public float ErrorDecrease;

            public int KNearestPercentage;

            public int KNearestOverrideN;

            public float ActivationThreshold;

            public int InputCacheFreq;

            public int InputCacheSize;

            public float LogRegC;

            /// <summary>
            /// Marshals the bool as one byte instead of the four-byte default, keeping the
            /// following field at the offset the native side expects.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool UseMultiButton;

            public float ScalarActivationThreshold;

            /// <summary>
            /// The name argument is never read; this constructor fills every field with preset
            /// values, whereas new Parameters() leaves all numbers zero and UseMultiButton false.
            /// </summary>
            public Parameters(string name)
            {
                MaximumNeurons = 1350;
                InsertNeuronThreshold = 10;
                EpochSize = 1000;
                EdgeMaxAge = 15133;
                WinnerAdjustment = 0.5F;
                NeighbourAdjustment = 0.04F;
                WinnerErrorDecrease = 0.8F;
                NeighbourErrorDecrease = 0.6F;
                ErrorDecrease = 0.1F;
                KNearestPercentage = 5;
                KNearestOverrideN = 50;
                ActivationThreshold = 20;
                InputCacheFreq = 10;
                InputCacheSize = 1000;
                LogRegC = 100;
                UseMultiButton = false;
                ScalarActivationThreshold = 50;
            }

            #region DEBUG

            public override string ToString()
            {
                return $"Parameters(MaximumNeurons: {MaximumNeurons}, InsertNeuronThreshold: {InsertNeuronThreshold}, "
                    + $"EpochSize: {EpochSize}, EdgeMaxAge: {EdgeMaxAge}, WinnerAdjustment: {WinnerAdjustment}, "
                    + $"NeighbourAdjustment: {NeighbourAdjustment}, WinnerErrorDecrease: {WinnerErrorDecrease}, "
                    + $"NeighbourErrorDecrease: {NeighbourErrorDecrease}, ErrorDecrease: {ErrorDecrease}, "
                    + $"KNearestPercentage: {KNearestPercentage}, KNearestOverrideN: {KNearestOverrideN}, ActivationThreshold: {ActivationThreshold}, "
                    + $"InputCacheFreq: {InputCacheFreq}, InputCacheSize: {InputCacheSize}, LogRegC: {LogRegC}, "
                    + $"UseMultiButton: {UseMultiButton}, ScalarActivationThreshold: {ScalarActivationThreshold})";
            }

            #endregion
        }

        /// <summary>
        /// Three parallel arrays where index i in each refers to the same sensor: the start value
        /// comes from the IDLE label's mean and the end value from the label's own mean.
        /// </summary>
        public struct FeatureStats
        {
            public int[] SensorIndices;
            public float[] StartCapacitances;
            public float[] EndCapacitances;

            public FeatureStats(int[] sensorIndices, float[] startCapacitances, float[] endCapacitances)
            {
                SensorIndices = sensorIndices;
                StartCapacitances = startCapacitances;
                EndCapacitances = endCapacitances;
            }
        }

        public struct SelectedFeatures
        {
            public ReturnCode ReturnCode;
            public Dictionary<string, FeatureStats> LabelFeatures;

            #region DEBUG

            /// <summary>
            /// Zip stops at the shorter array, so mismatched lengths print only the paired entries
            /// instead of throwing.
            /// </summary>
            public override string ToString()
            {
                var result = $"Selected features: {ReturnCode} [\n";

                if (LabelFeatures != null)
                {
                    foreach (var label in LabelFeatures)
                    {
                        // Pair up each StartCapacitance with the corresponding EndCapacitance
                        var capacitances = label.Value.StartCapacitances.Zip(label.Value.EndCapacitances,
                            (start, end) => $"{start}-{end}");

                        // Combine SensorIndices with their corresponding capacitance ranges
                        var sensorCapacitancePairs = label.Value.SensorIndices.Zip(capacitances,
                            (index, range) => $"{index}: {range}");

                        // For SensorIndices [3, 7], Start [0.1, 0.2] and End [0.4, 1.2], this
                        // writes "3: 0.1-0.4" and "7: 0.2-1.2" on separate indented lines under
                        // the label.
                        result += $"    Label {label.Key}: \n        {string.Join(",\n        ", sensorCapacitancePairs)}\n";
                    }
                }

                result += "]";
                return result;
            }

            #endregion
        }

        #endregion

        #region DLL Init

        /// <summary>
        /// Raw entry points. Strings use the default ANSI marshalling, except the two file-path
        /// calls, which pass UTF-16. Every block these return must go back to its own free
        /// function.
        /// </summary>
        internal static class DLL
        {
            /// <summary>
            /// The managed defaults apply only when C# callers omit the arguments; CreateModel
            /// always passes all five.
            /// </summary>
            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "createModel")]
            public static extern ReturnCode createModel(string id, int inputDimension, int outputDimension,
                int gloveSize = 0,
                ModelId.Type modelType = ModelId.Type.GESTURE);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "removeModel")]
            public static extern ReturnCode removeModel(string id);

            /// <summary>
            /// The returned ModelList owns native memory until freeModelList is called with the
            /// same struct.
            /// </summary>
            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getModelIDs")]
            public static extern ModelList getModelIDs();

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freeModelList")]
            public static extern ReturnCode freeModelList(ModelList list);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "trainModel")]
            public static extern ReturnCode trainModel(string id, float[] inputValues, int inputLength, float[] outputValues, int outputLength,
                string[] labels, int labelsLength);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "deleteBinding")]
            public static extern ReturnCode deleteBinding(string id, string[] labels, int labelsLength);

            /// <summary>
            /// The returned ModelOutput owns native memory until freeModelOutput is called with it.
            /// </summary>
            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "queryModel")]
            public static extern ModelOutput queryModel(string id, float[] inputValues, int length);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freeModelOutput")]
            public static extern ReturnCode freeModelOutput(ModelOutput output);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "saveModels", CharSet = CharSet.Unicode)]
            public static extern ReturnCode saveModels(string filePath);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "loadModels", CharSet = CharSet.Unicode)]
            public static extern ReturnCode loadModels(string filePath);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getBindingList")]
            public static extern BindingList getBindingList(string id);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freeBindingList")]
            public static extern ReturnCode freeBindingList(BindingList list);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "debugNodes")]
            public static extern ReturnCode debugNodes(string id);

            /// <summary>
            /// The result must be released through freeSelectFeaturesResult after its arrays are
            /// copied.
            /// </summary>
            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "selectFeatures")]
            public static extern SelectFeaturesResult selectFeatures(string id);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freeSelectFeaturesResult")]
            public static extern ReturnCode freeSelectFeaturesResult(SelectFeaturesResult result);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setModelParams")]
            public static extern ReturnCode setModelParams(string id, Parameters parameters);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getModelParams")]
            public static extern ParameterResult getModelParams(string id);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setQueryMask")]
            public static extern ReturnCode setQueryMask(string id, int[] mask, int length);

            [DllImport(ML_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setScalarThresholdLabels")]
            public static extern ReturnCode setScalarThresholdLabels(string id, string[] labels, int length);
        }
        #endregion

        /// <summary>
        /// Ids known on the managed side, added by CreateModel, rebuilt by LoadModels and trimmed
        /// by RemoveModel. Whether it is empty decides the argument ModelsChanged receives.
        /// </summary>
        static readonly List<string> Models = new List<string>();
        /// <summary>
        /// Initial and maximum count of 1, so this acts as a mutex that is not tied to a thread.
        /// Every WaitOne needs a matching Release, or all later wrapper calls block.
        /// </summary>
        static readonly Semaphore ThreadLock = new Semaphore(1, 1);

        #region DLL Wrappers

        /// <summary>
        /// An outputDimensions of 0 means the output matches the input: CreateModel("a", 12) calls
        /// createModel("a", 12, 12, 0, GESTURE).
        /// </summary>
        public static ReturnCode CreateModel(string id, int inputDimensions, int outputDimensions = 0, int gloveSize = 0,
            ModelId.Type modelType = ModelId.Type.GESTURE)
        {
            // A null or empty id returns Failure without touching the library or the semaphore.
            if (string.IsNullOrEmpty(id))
            {
                return ReturnCode.Failure;
            }

            if (outputDimensions == 0)
            {
                //doesnt include labels
                outputDimensions = inputDimensions;
            }

            ThreadLock.WaitOne();
            var ret = DLL.createModel(id, inputDimensions, outputDimensions, gloveSize, modelType);
            ThreadLock.Release();
            // The id is recorded and the event raised only on Success; any other code leaves the
            // managed list unchanged.
            if (ret == ReturnCode.Success)
            {
                //store for unity model selection
                Models.Add(id);
                ModelChangedCall(true);
            }

            return ret;
        }

        /// <summary>
        /// Returns InvalidInputError for an empty id and UnknownError for any exception raised
        /// around the native call.
        /// </summary>
        public static ReturnCode RemoveModel(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return ReturnCode.InvalidInputError;
            }

            try
            {
                ThreadLock.WaitOne();
                var ret = DLL.removeModel(id);
                ThreadLock.Release();

                if (ret == ReturnCode.Success)
                {
                    Models.Remove(id);
                    // Removing one of several models raises no event; false is sent only when the
                    // last known id goes.
                    if (Models.Count() == 0) ModelChangedCall(false);
                }

                return ret;
            }
            catch (Exception)
            {
                return ReturnCode.UnknownError;
            }
        }

        /// <summary>
        /// Returns a managed copy of the library's current ids, or an empty array when there are
        /// none or the library reports an error.
        /// </summary>
        public static string[] GetModelList()
        {
            var list = new List<String>();

            ThreadLock.WaitOne();
            ModelList ml = DLL.getModelIDs();
            ThreadLock.Release();

            // A zero length returns at once, before any pointers are read.
            if (ml.IdsLength == 0)
                return list.ToArray();

            IntPtr[] array = new IntPtr[ml.IdsLength];
            Marshal.Copy(ml.Ids, array, 0, ml.IdsLength);
            for (int i = 0; i < ml.IdsLength; i++)
            {
                // string.Copy makes each id independent of the native buffer, which freeModelList
                // releases below.
                list.Add(string.Copy(Marshal.PtrToStringAnsi(array[i])));
            }

            // The library signals errors as a first entry containing "ERROR". ERROR_NO_MODELS
            // stays silent, other errors are logged, and either way the caller gets an empty
            // array.
            if (list[0].Contains("ERROR"))
            {
                if (list[0] != "ERROR_NO_MODELS") //no log spam
                    Logger.LogWarning($"Tried to get model list but got error: {list[0]}");
                list.Clear();
            }

            // Freed only after every string has been copied out; reading array entries after this
            // point would touch released memory.
            DLL.freeModelList(ml);

            return list.ToArray();
        }

        /// <summary>
        /// Only labels[0] is checked: null or empty is rejected with InvalidInputError, and an
        /// empty labels array throws IndexOutOfRangeException there. All lengths passed on are the
        /// managed array lengths.
        /// </summary>
        public static ReturnCode TrainModel(string id, float[] inputValues, float[] outputValues, string[] labels)
        {
            if (string.IsNullOrEmpty(labels[0]))
            {
                Logger.LogError("Bad Label Passed Into Training");
                return ReturnCode.InvalidInputError;
            }

            ThreadLock.WaitOne();
            ReturnCode code = DLL.trainModel(id, inputValues, inputValues.Length, outputValues, outputValues.Length, labels, labels.Length);
            ThreadLock.Release();

            return code;
        }

        /// <summary>
        /// Passes the labels and their count to deleteBinding under the lock.
        /// </summary>
        public static ReturnCode UnbindInput(string id, string[] labels)
        {
            ThreadLock.WaitOne();
            var ret = DLL.deleteBinding(id, labels, labels.Length);
            ThreadLock.Release();

            return ret;
        }

        /// <summary>
        /// Copies the native query result into managed arrays and always frees the native output
        /// before returning.
        /// </summary>
        public static QueryOutput QueryModel(string id, float[] inputValues)
        {
            QueryOutput outputs = new QueryOutput();
            ThreadLock.WaitOne();
            ModelOutput output = DLL.queryModel(id, inputValues, inputValues.Length);
            ThreadLock.Release();

            outputs.ReturnCode = output.ReturnCode;

            // A non-success code still carries a native block, so it is freed before the empty
            // result is returned.
            if (output.ReturnCode != ReturnCode.Success)
            {
                outputs.Labels = new string[] { };
                outputs.OutputValues = new float[] { };
                FreeOutput(output);
                return outputs;
            }

            // Success with zero labels or zero values is logged and treated like a failure, except
            // that ReturnCode keeps Success.
            if (output.LabelsLength <= 0 || output.OutputValuesLength <= 0)
            {
                Logger.LogError($"Dangerous Query Result\nCode: {outputs.ReturnCode}\nLabels Length:{output.LabelsLength}\nOutput Length:{output.OutputValuesLength}");
                outputs.Labels = new string[] { };
                outputs.OutputValues = new float[] { };
                FreeOutput(output);
                return outputs;
            }

            // Per the ModelOutput notes, the leading values hold the matched centroid and the rest
            // follow it.
            outputs.OutputValues = new float[output.OutputValuesLength];
            Marshal.Copy(output.OutputValues, outputs.OutputValues, 0, output.OutputValuesLength);

            // Labels is an array of LabelsLength string pointers, each copied into a managed
            // string below.
            IntPtr[] array = new IntPtr[output.LabelsLength];
            Marshal.Copy(output.Labels, array, 0, output.LabelsLength);
            outputs.Labels = new string[output.LabelsLength];
            for (int i = 0; i < output.LabelsLength; i++)
            {
                outputs.Labels[i] = string.Copy(Marshal.PtrToStringAnsi(array[i]));
            }

            // All copies are done by here; neither the float buffer nor the label pointers may be
            // read after this.
            FreeOutput(output);
            return outputs;
        }

        /// <summary>
        /// Calls into the library without taking ThreadLock.
        /// </summary>
        static ReturnCode FreeOutput(ModelOutput output)
        {
            return DLL.freeModelOutput(output);
        }

        /// <summary>
        /// The path is marshalled as UTF-16 because saveModels is imported with CharSet.Unicode.
        /// </summary>
        public static ReturnCode SaveModels(string filePath)
        {
            ThreadLock.WaitOne();
            ReturnCode ret = DLL.saveModels(filePath);
            ThreadLock.Release();

            return ret;
        }

        /// <summary>
        /// On any code other than Success, the managed list is left unchanged and no event is
        /// raised.
        /// </summary>
        public static ReturnCode LoadModels(string filePath)
        {
            ThreadLock.WaitOne();
            ReturnCode ret = DLL.loadModels(filePath);
            ThreadLock.Release();
            if (ret != ReturnCode.Success)
            {
                return ret;
            }

            // GetModelList takes ThreadLock itself, so it must run after the Release above;
            // calling it while holding the count-of-one semaphore would block forever.
            string[] loadedModels = GetModelList();
            Models.Clear();
            foreach (string s in loadedModels)
            {
                // Drops duplicate ids, so each id appears once in the rebuilt list.
                if (!Models.Contains(s))
                {
                    Models.Add(s);
                }
            }

            // Reports the reloaded state, so a load that yields no models sends false.
            ModelChangedCall(Models.Count() > 0);

            return ret;
        }

        /// <summary>
        /// Collects binding ids into an ordinal HashSet, so duplicates collapse and null or empty
        /// entries are skipped; the returned order is whatever the set yields.
        /// </summary>
        public static string[] GetModelBindings(string id)
        {
            var bindings = new HashSet<string>(StringComparer.Ordinal);

            BindingList list = DLL.getBindingList(id); //no locking
            if (list.IdsLength != 0)
            {
                IntPtr[] array = new IntPtr[list.IdsLength];
                Marshal.Copy(list.BindingIds, array, 0, list.IdsLength);
                for (int i = 0; i < array.Length; i++)
                {
                    string bindingId = Marshal.PtrToStringAnsi(array[i]);
                    if(string.IsNullOrEmpty(bindingId))
                        continue;
                    
                    bindings.Add(bindingId);
                }
            }

            // Called whether or not any ids were read.
            DLL.freeBindingList(list);
            return bindings.ToArray();
        }

        /// <summary>
        /// The null-conditional keeps a call with no subscribers from throwing.
        /// </summary>
        static void ModelChangedCall(bool value) => ModelsChanged?.Invoke(value);

        /// <summary>
        /// Passes straight through to the library without taking ThreadLock.
        /// </summary>
        public static ReturnCode DebugNodes(string id)
        {
            return DLL.debugNodes(id);
        }

        /// <summary>
        /// Converts the native per-label feature selection into sensor index, start and end arrays
        /// keyed by label.
        /// </summary>
        public static SelectedFeatures SelectFeatures(string id)
        {
            var selectedFeatures = new SelectedFeatures();

            ThreadLock.WaitOne();
            SelectFeaturesResult result = DLL.selectFeatures(id);
            ThreadLock.Release();

            selectedFeatures.ReturnCode = result.Code;

            // On failure or zero labels, LabelFeatures stays null and the native result is not
            // freed here.
            if (result.Code != ReturnCode.Success || result.LabelsLength == 0)
                return selectedFeatures;

            // InputDim is the length of every FeatureMeans array, and each sensor index is used to
            // look up values in those arrays.
            int inputDim = result.InputDim;

            // Each of the four parallel native arrays is copied as LabelsLength entries, so entry
            // i of each belongs to label i.
            IntPtr[] selectionLabelsArray = new IntPtr[result.LabelsLength];
            Marshal.Copy(result.Labels, selectionLabelsArray, 0, result.LabelsLength);

            // Retrieve pointers to features and feature length
            int[] selectedFeaturesLength = new int[result.LabelsLength];
            Marshal.Copy(result.FeaturesLength, selectedFeaturesLength, 0, result.LabelsLength);

            // Retrieve array of indices for sensors
            IntPtr[] selectedFeaturesIndicesArrays = new IntPtr[result.LabelsLength];
            Marshal.Copy(result.Features, selectedFeaturesIndicesArrays, 0, result.LabelsLength);

            // Retrieve pointers to feature means
            IntPtr[] featureMeansArrays = new IntPtr[result.LabelsLength];
            Marshal.Copy(result.FeatureMeans, featureMeansArrays, 0, result.LabelsLength);

            selectedFeatures.LabelFeatures = new Dictionary<string, FeatureStats>();
            // Zero-filled until the IDLE label replaces it. It is read later only when IDLE was
            // found, so the zeros never reach a result.
            float[] idleMeans = new float[inputDim];
            // Projects each label pointer into a tuple that pairs it with its feature count,
            // feature-index pointer and means pointer at the same index.
            selectionLabelsArray.Select((ptr, i) =>
            (
                Label: string.Copy(Marshal.PtrToStringAnsi(ptr)),
                    SensorIndices: new int[selectedFeaturesLength[i]],
                    InputMeans: new float[inputDim],
                    FeaturesLength: selectedFeaturesLength[i],
                    FeaturesArray: selectedFeaturesIndicesArrays[i],
                    FeatureMeansArray: featureMeansArrays[i]
            ))
            .ToList()
            .ForEach(item =>
            {
                // Copies FeaturesLength sensor indices and then all inputDim means for this label
                // out of native memory.
                Marshal.Copy(item.FeaturesArray, item.SensorIndices, 0, item.FeaturesLength);
                Marshal.Copy(item.FeatureMeansArray, item.InputMeans, 0, inputDim);

                // The IDLE label is matched by the enum member's name; its full means array
                // becomes the baseline for every label's start values.
                if (item.Label == ControllerButton.IDLE.ToString())
                {
                    idleMeans = item.InputMeans;
                }

                // Zero-filled placeholder; the second pass below replaces it with IDLE means.
                float[] startCapacitances = new float[item.FeaturesLength];
                // For SensorIndices [3, 7] with InputMeans[3] = 0.4 and InputMeans[7] = 1.2, End
                // becomes [0.4, 1.2].
                float[] endCapacitances = item.SensorIndices.Select(index => item.InputMeans[index]).ToArray();
                selectedFeatures.LabelFeatures[item.Label] = new FeatureStats(item.SensorIndices, startCapacitances, endCapacitances);
            });

            // Freed once all native arrays are copied; the reshaping below uses only managed data.
            FreeSelectFeaturesResult(result);
            // Rebuilds each entry with start values taken from idleMeans at the same indices. If
            // idleMeans[3] = 0.1, sensor 3 above gets the range 0.1 to 0.4.
            if (selectedFeatures.LabelFeatures.ContainsKey(ControllerButton.IDLE.ToString()))
            {
                selectedFeatures.LabelFeatures = selectedFeatures.LabelFeatures.ToDictionary(
                    kvp => kvp.Key, // Retain the original key (label)
                    kvp => new FeatureStats(kvp.Value.SensorIndices,
                    kvp.Value.SensorIndices.Select(index => idleMeans[index]).ToArray(),
                    kvp.Value.EndCapacitances));
            }
            else
            {
                // Without an IDLE label there is no baseline, so the dictionary is emptied while
                // ReturnCode stays Success.
                selectedFeatures.LabelFeatures.Clear();
            }

            return selectedFeatures;
        }

        /// <summary>
        /// A result with a zero Labels or Features pointer, such as a default struct, returns
        /// Failure without calling the library.
        /// </summary>
        public static ReturnCode FreeSelectFeaturesResult(SelectFeaturesResult result)
        {
            if (result.Labels == IntPtr.Zero || result.Features == IntPtr.Zero)
            {
                return ReturnCode.Failure;
            }

            return DLL.freeSelectFeaturesResult(result);
        }

        /// <summary>
        /// Parameters is copied by value into the native call under the lock.
        /// </summary>
        public static ReturnCode SetParameters(string id, Parameters parameters)
        {
            ThreadLock.WaitOne();
            ReturnCode ret = DLL.setModelParams(id, parameters);
            ThreadLock.Release();

            return ret;
        }

        /// <summary>
        /// Code and Parameters come back together in one by-value struct.
        /// </summary>
        public static ParameterResult GetParameters(string id)
        {
            ThreadLock.WaitOne();
            ParameterResult ret = DLL.getModelParams(id);
            ThreadLock.Release();

            return ret;
        }

        /// <summary>
        /// The length comes from the mask array, so a null mask throws before the native call.
        /// </summary>
        public static ReturnCode SetQueryMask(string id, int[] mask)
        {
            ThreadLock.WaitOne();
            ReturnCode code = DLL.setQueryMask(id, mask, mask.Length);
            ThreadLock.Release();

            return code;
        }

        /// <summary>
        /// A null id or labels array returns InvalidInputError before the lock is taken; an empty
        /// labels array is still passed on with length 0.
        /// </summary>
        public static ReturnCode SetScalarLabels(string id, string[] labels)
        {
            if (id == null || labels == null)
            {
                return ReturnCode.InvalidInputError;
            }

            ThreadLock.WaitOne();
            ReturnCode code = DLL.setScalarThresholdLabels(id, labels, labels.Length);
            ThreadLock.Release();

            return code;
        }

        #endregion
    }
}
