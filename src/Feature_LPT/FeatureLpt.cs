/*
 * Connects the LPT feature to a generic feature framework. The plugin class creates the view
 * model, the data handler and a device script, and uses device properties to trim the test ids a
 * user can pick. Data moves as a single-row table with three byte columns: execution state, test
 * id and test result. The script fills that table from the device, the handler copies the row into
 * its temporary model, and save and load convert between the model and a FeatureData item under
 * the same Values name. Reads and writes pass through the handler's ExecuteReadWriteFunction to
 * the script's queue methods, and writes send only execution state and test id.
 */
using FeatureGenerics.Utilities;
using System.Linq;
namespace FeatureLpt
{
    using System;
    using System.Linq.Expressions;
    using Utility;
    using Utility.Types;
    using FeatureGenerics.ViewModel;
    using FeatureGenerics.DataHandler;
    
    
    /// <summary>
    /// Entry point the framework uses to get the LPT view model, data handler and script; it keeps
    /// no state of its own.
    /// </summary>
    public class FeatureLpt:
        FeatureGenerics.Interfaces.IFeaturePlugin
    {
        
        public string FeatureId
        {
            get
            {
                return Utility.FeatureSet.Lpt.FeatureId;
            }
        }
        
        /// <summary>
        /// The featureSet and privilegesData arguments are ignored. The view model is cast with as,
        /// so a view model of any type other than LptViewModel reaches the handler as null.
        /// </summary>
        public FeatureGenerics.DataHandler.FeatureDataHandlerBase GetDataHandler(FeatureGenerics.ViewModel.FeatureViewModel viewModel, Utility.IFeatures featureSet=null, FeatureGenerics.DataHandler.PrivilegesData privilegesData=null)
        {
            return new LptDataHandler(viewModel as LptViewModel);
        }
        
        /// <summary>
        /// Only one script id is recognised, and it gets a new MemoryBankCommand on the given
        /// communication manager. Every other id returns null.
        /// </summary>
        public FeatureGenerics.Scripts.FeatureScript GetScript(string scriptId, CommLayer.ICommunicationManager commManager, object specialParametersObject=null)
        {
            if ((scriptId == StringLookup.bm(36755)))
            {
                return new MemoryBankCommand(commManager);
            }
            return null;
        }
        
        /// <summary>
        /// The featureId, readableName and specialParametersObject arguments are ignored. The id
        /// and short name always come from the LPT feature set; only the version is taken from the
        /// caller.
        /// </summary>
        public FeatureGenerics.ViewModel.FeatureViewModel GetViewModel(int featureVersion, string featureId=null, string readableName=null, object specialParametersObject=null)
        {
            return new LptViewModel(Utility.FeatureSet.Lpt.FeatureId, Utility.FeatureSet.Lpt.ShortName, featureVersion);
        }
        
        /// <summary>
        /// Delegates to ViewModelValidator, which can rebuild AvailableTestId and reset TestId on
        /// the given view model. The readNode argument is not used.
        /// </summary>
        public void InitializeViewModel(DeviceLayerInterface.IDeviceProperties properties, FeatureGenerics.ViewModel.FeatureViewModel viewModel, NetworkLayout.NetworkNode readNode=null)
        {
            ViewModelValidator.ValidateViewModel(properties, viewModel);
        }
    }
    /// <summary>
    /// Translates between the LPT view model, stored FeatureData and the script's Values table, and
    /// starts device reads and writes.
    /// </summary>
    public class LptDataHandler:
        FeatureGenerics.DataHandler.FeatureDataHandlerBase, FeatureGenerics.DataHandler.IFileDataHandler
    {
        
        public LptDataHandler(FeatureGenerics.ViewModel.FeatureViewModel viewModel):
                base(viewModel, Utility.FeatureSet.Lpt)
        {
        }
        
        /// <summary>
        /// Typed view of the base model; the cast throws InvalidCastException if the base holds a
        /// different model type.
        /// </summary>
        private LptViewModelData Model
        {
            get
            {
                return ((LptViewModelData)(base.Model));
            }
        }
        
        private LptViewModelData TempModel
        {
            get
            {
                return ((LptViewModelData)(base.TempModel));
            }
        }
        
        public bool IsDataValidForSaving()
        {
            return base.Model.IsValid;
        }
        
        /// <summary>
        /// Works on a clone, so base.Model is never changed here; the caller gets the validated
        /// clone back. The allowLoadingEnabled argument is not used. When allowLoadingConfiguration
        /// is false, the clone comes back unchanged apart from Validate.
        /// </summary>
        public FeatureGenerics.ViewModel.FeatureViewModel SetFeatureData(FeatureGenerics.DataHandler.FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
        {
            LptViewModelData ret = ((LptViewModelData)(base.Model.Clone()));
            if (allowLoadingConfiguration)
            {
                // A missing Values item reports an error and returns null rather than a partially
                // loaded model.
                if ((data.ItemData.ContainsKey(Utility.FeatureSet.Lpt.Values) == false))
                {
                    string errorMessage = string.Format(FeatureGenerics.FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, base.FeatureId);
                    base.InvokeErrorMessage(errorMessage, null);
                    return null;
                }
                FeatureGenerics.DataHandler.FeatureItemData Values = data.ItemData[Utility.FeatureSet.Lpt.Values];
                // Only row 0 is read, so the table needs at least one row. The (byte) cast
                // unboxes, so each cell must hold a boxed byte; an int or another numeric type
                // throws InvalidCastException.
                ret.ExecutionState.Value = ((byte)(Values.FeatureData.Rows[0][Utility.FeatureSet.Lpt.ExecutionState]));
                ret.TestId.Value = ((byte)(Values.FeatureData.Rows[0][Utility.FeatureSet.Lpt.TestId]));
                ret.TestResult.Value = ((byte)(Values.FeatureData.Rows[0][Utility.FeatureSet.Lpt.TestResult]));
            }
            ret.Validate();
            return ret;
        }
        
        /// <summary>
        /// Always returns a FeatureData carrying the id, extension and version. It holds no items
        /// when the model is invalid (after reporting an error) or when allowSaving is false.
        /// </summary>
        public FeatureGenerics.DataHandler.FeatureData GetFeatureData(bool allowSaving)
        {
            FeatureGenerics.DataHandler.FeatureItemData data = default(FeatureGenerics.DataHandler.FeatureItemData);
            FeatureGenerics.DataHandler.FeatureData ret = new FeatureGenerics.DataHandler.FeatureData(base.FeatureId, Model.FeatureIdExtension, Model.FeatureVersion);
            if ((Model.IsValid == false))
            {
                string errorMessage = string.Format(FeatureGenerics.FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, base.FeatureId);
                base.InvokeErrorMessage(errorMessage, null);
                return ret;
            }
            if ((allowSaving != false))
            {
                // The table name and columns match the table LptScriptBase builds, so
                // SetFeatureData can read this output back unchanged.
                System.Data.DataTable Values = new System.Data.DataTable(Utility.FeatureSet.Lpt.Values);
                Values.Columns.Add(Utility.FeatureSet.Lpt.ExecutionState, typeof(byte));
                Values.Columns.Add(Utility.FeatureSet.Lpt.TestId, typeof(byte));
                Values.Columns.Add(Utility.FeatureSet.Lpt.TestResult, typeof(byte));
                Values.Rows.Add(new object[] {
                            Model.ExecutionState.Value, 
                            Model.TestId.Value, 
                            Model.TestResult.Value});
                data = new FeatureGenerics.DataHandler.FeatureItemData();
                data.ItemName = Utility.FeatureSet.Lpt.Values;
                data.FeatureData = Values;
                ret.ItemData.Add(data.ItemName, data);
            }
            return ret;
        }
        
        /// <summary>
        /// Does nothing unless the script is a MemoryBankCommand. The queued read fills the
        /// script's Values table, and HandleFeatureDataReceived copies it into TempModel.
        /// </summary>
        public override void ReadConfiguration()
        {
            MemoryBankCommand scriptV1 = (base.Script as MemoryBankCommand);
            if ((scriptV1 != null))
            {
                base.ExecuteReadWriteFunction(delegate ()
                {
                    scriptV1.QueueRead(ReadNode);
                }, Utility.FeatureSet.Lpt.Values);
            }
        }
        
        public override void WriteConfiguration()
        {
            MemoryBankCommand scriptV1 = (base.Script as MemoryBankCommand);
            if ((scriptV1 != null))
            {
                base.ExecuteReadWriteFunction(delegate ()
                {
                    // Only ExecutionState and TestId go to the device; TestResult is never
                    // written. The values are read from Model when the delegate runs.
                    scriptV1.QueueWrite(Model.ExecutionState.Value, Model.TestId.Value, WriteNode);
                }, Utility.FeatureSet.Lpt.Values);
            }
        }
        
        /// <summary>
        /// Other feature names are ignored. Received values go into TempModel, not Model, and row 0
        /// must exist with byte cells.
        /// </summary>
        public override void HandleFeatureDataReceived(string featureName)
        {
            if ((featureName == Utility.FeatureSet.Lpt.Values))
            {
                System.Data.DataTable Value = base.Script.GetData(Utility.FeatureSet.Lpt.Values);
                this.TempModel.ExecutionState.Value = ((byte)(Value.Rows[0][Utility.FeatureSet.Lpt.ExecutionState]));
                this.TempModel.TestId.Value = ((byte)(Value.Rows[0][Utility.FeatureSet.Lpt.TestId]));
                this.TempModel.TestResult.Value = ((byte)(Value.Rows[0][Utility.FeatureSet.Lpt.TestResult]));
            }
        }
    }
}
/// <summary>
/// Checks that the view model is an LptViewModelData, then applies the device's test-id mask to it.
/// </summary>
internal static class ViewModelValidator
{
    
    internal static void ValidateViewModel(DeviceLayerInterface.IDeviceProperties properties, FeatureGenerics.ViewModel.FeatureViewModel model)
    {
        // A null model throws ArgumentException; a model of the wrong type throws
        // InvalidCastException naming its FeatureId.
        if ((model == null))
        {
            throw new System.ArgumentException(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelIsNull);
        }
        FeatureLpt.LptViewModelData Model = (model as FeatureLpt.LptViewModelData);
        if ((Model == null))
        {
            throw new System.InvalidCastException(string.Format(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelTypeIncorrect, model.FeatureId));
        }
        ValidateViewModel((properties as DeviceLayerInterface.FeatureProperties.IPropertiesLpt), Model);
    }

    /// <summary>
    /// When properties are missing, or the mask is null or empty, the model is left unchanged and
    /// Validate is not called.
    /// </summary>
    private static void ValidateViewModel(DeviceLayerInterface.FeatureProperties.IPropertiesLpt properties, FeatureLpt.LptViewModelData model)
    {
        if ((properties == null))
        {
            return;
        }
        if (((properties.LptTestIdMask == null) 
                    || (properties.LptTestIdMask.Count <= 0)))
        {
            return;
        }
        // A set bit excludes that test id. BitArray takes bit 0 as the lowest bit of the first
        // byte, so the mask byte 0x05 sets bits 0 and 2. With TestId ranging 0..3, AvailableTestId
        // then becomes {1, 3}. The mask needs at least Max+1 bits, or the indexer throws
        // ArgumentOutOfRangeException.
        System.Collections.BitArray mask = new System.Collections.BitArray(properties.LptTestIdMask.ToArray());
        model.AvailableTestId.Clear();
        for (int testId = model.TestId.Min; (testId <= model.TestId.Max); testId = (testId + 1))
        {
            if ((mask[testId] == false))
            {
                model.AvailableTestId.Add(((byte)(testId)));
            }
        }
        // Whenever any id is available, TestId is set to the first one, even if its current value
        // was already allowed. If none is available, TestId keeps its value and Validate runs
        // anyway.
        if (model.AvailableTestId.Any())
        {
            model.TestId.Value = model.AvailableTestId.First();
        }
        model.Validate();
    }
}
/// <summary>
/// Base for LPT device scripts. The constructor registers the Values table that the handler reads,
/// and subclasses do the device I/O.
/// </summary>
internal abstract class LptScriptBase:
    FeatureGenerics.Scripts.FeatureScript
{
    
    protected LptScriptBase(CommLayer.ICommunicationManager commManager):
            base(commManager, null)
    {
        System.Data.DataTable Values = new System.Data.DataTable(Utility.FeatureSet.Lpt.Values);
        Values.Columns.Add(Utility.FeatureSet.Lpt.ExecutionState, typeof(byte));
        Values.Columns.Add(Utility.FeatureSet.Lpt.TestId, typeof(byte));
        Values.Columns.Add(Utility.FeatureSet.Lpt.TestResult, typeof(byte));
        base.FeatureData.Add(Utility.FeatureSet.Lpt.Values, Values);
    }

    internal void QueueRead(NetworkLayout.NetworkNode node)
    {
        // Rows are cleared before queueing, so the table cannot still hold a row from an earlier
        // read when this read completes.
        this.FeatureData[Utility.FeatureSet.Lpt.Values].Clear();
        this.QueueAction(() => { this.ReadFromDevice(node); }, Utility.FeatureSet.Lpt.Values, CommLayerInterface.ReadWriteStatus.Read, node);
    }
    
    /// <summary>
    /// The byte values are captured when QueueWrite is called, so later model changes do not affect
    /// this queued write.
    /// </summary>
    internal void QueueWrite(byte executionState, byte testId, NetworkLayout.NetworkNode node)
    {
        this.QueueAction(delegate ()
        {
            this.WriteToDevice(executionState, testId, node);
        }, Utility.FeatureSet.Lpt.Values, CommLayerInterface.ReadWriteStatus.Write, node);
    }

    protected abstract void ProcessMessage(CommLayerInterface.CommunicationMessage message);

    protected abstract void ReadFromDevice(NetworkLayout.NetworkNode node);

    protected abstract void WriteToDevice(byte executionState, byte testId, NetworkLayout.NetworkNode node);
}
/// <summary>
/// Checks a view model's TestId against AvailableTestId, in a lenient variant and a strict variant.
/// </summary>
internal static class ViewModelChecker
{
    
    /// <summary>
    /// Throws ArgumentException for a null model or a model of the wrong type, then runs the
    /// lenient check.
    /// </summary>
    internal static void CheckViewModelType(FeatureGenerics.ViewModel.FeatureViewModel viewModel)
    {
        if ((viewModel == null))
        {
            throw new System.ArgumentException(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelIsNull);
        }
        FeatureLpt.LptViewModelData ViewModel = (viewModel as FeatureLpt.LptViewModelData);
        if ((ViewModel == null))
        {
            throw new System.ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Validator_IncorrectModelProvided, StringLookup.bm(36743)));
        }
        CheckViewModelType(ViewModel);
    }
    
    /// <summary>
    /// Same type checks as CheckViewModelType, followed by the strict check.
    /// </summary>
    internal static void CheckViewModelTypeStrict(FeatureGenerics.ViewModel.FeatureViewModel viewModel)
    {
        if ((viewModel == null))
        {
            throw new System.ArgumentException(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelIsNull);
        }
        FeatureLpt.LptViewModelData ViewModel = (viewModel as FeatureLpt.LptViewModelData);
        if ((ViewModel == null))
        {
            throw new System.ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Validator_IncorrectModelProvided, StringLookup.bm(36743)));
        }
        CheckViewModelTypeStrict(ViewModel);
    }
    
    /// <summary>
    /// Marks TestId Broken when the list is empty or does not hold the current value. It never sets
    /// Valid, so an earlier Broken status stays until something else clears it.
    /// </summary>
    private static void CheckViewModelType(FeatureLpt.LptViewModelData viewModel)
    {
        if (((viewModel.AvailableTestId.Any() == false) 
                    || (viewModel.AvailableTestId.Contains(viewModel.TestId.Value) == false)))
        {
            viewModel.TestId.StatusMessage = FeatureLpt.Strings.L1_L2_Validator_Form_not_found;
            viewModel.TestId.Status  = FeatureGenerics.ViewModel.ParameterStatus.Broken;
        }
    }
    
    /// <summary>
    /// An empty list marks TestId Broken. Otherwise an id outside the list is replaced by the first
    /// available id and marked Valid with an empty message. An id already in the list is left
    /// untouched.
    /// </summary>
    private static void CheckViewModelTypeStrict(FeatureLpt.LptViewModelData viewModel)
    {
        if ((viewModel.AvailableTestId.Any() == false))
        {
            viewModel.TestId.StatusMessage = FeatureLpt.Strings.L1_L2_Validator_Form_not_found;
            viewModel.TestId.Status = FeatureGenerics.ViewModel.ParameterStatus.Broken;
        }
        else if ((viewModel.AvailableTestId.Contains(viewModel.TestId.Value) == false))
        {
            viewModel.TestId.Value = viewModel.AvailableTestId.First();
            viewModel.TestId.StatusMessage = string.Empty;
            viewModel.TestId.Status  = FeatureGenerics.ViewModel.ParameterStatus.Valid;
        }
    }
}
namespace FeatureLpt
{
    /// <summary>
    /// Concrete view model that subscribes to events when it is constructed.
    /// </summary>
    public sealed class LptViewModel:
        LptViewModelData
    {
        
        public LptViewModel(string featureId, string readableName, int featureVersion=1, int? featureIdExtension=null):
                base(featureId, readableName, featureVersion, featureIdExtension)
        {
            SubscribeEvents();
        }
        
        /// <summary>
        /// The subscriptions are removed while base.Copy loads the values and restored afterwards.
        /// One InvokeViewModelChanged(false) then follows the whole copy.
        /// </summary>
        public override void Copy(FeatureGenerics.ViewModel.FeatureViewModel model)
        {
            UnsubscribeEvents();
            base.Copy(model);
            SubscribeEvents();
            base.InvokeViewModelChanged(false);
        }
    }
}
