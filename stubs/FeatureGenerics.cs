// Stand-in for the host's FeatureGenerics library: the plug-in interface, the view model and its parameters,
// the data handler and the feature script that a feature plug-in builds on.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayer;
using CommLayerInterface;
using FeatureGenerics.Scripts;
using FeatureGenerics.Validator.ViewModelValidator;
using FeatureGenerics.ViewModel;
using NetworkLayout;

namespace FeatureGenerics
{
	public static class FeatureGenericStrings
	{
		public const string DataHandler_Error_WhileLoadingFeatureValues = "The values of feature {0} could not be loaded.";
		public const string DataHandler_Error_FeatureDataIsInvalid = "The data of feature {0} is invalid and is not saved.";
		public const string Validator_ViewModelIsNull = "No view model was given.";
		public const string Validator_ViewModelTypeIncorrect = "The view model of feature {0} is of an incorrect type.";
		public const string Validator_IncorrectModelProvided = "An incorrect model was provided; expected {0}.";
	}
}

namespace FeatureGenerics.Interfaces
{
	public interface IFeaturePlugin
	{
		string FeatureId { get; }

		DataHandler.FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, Utility.IFeatures featureSet = null, DataHandler.PrivilegesData privilegesData = null);

		FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null);

		FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, object specialParametersObject = null);

		void InitializeViewModel(DeviceLayerInterface.IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null);
	}
}

namespace FeatureGenerics.Validator.ViewModelValidator
{
	public delegate void ViewModelCheck(FeatureViewModel viewModel);
}

namespace FeatureGenerics.ViewModel
{
	public enum ParameterStatus
	{
		Valid,
		Broken,
	}

	public abstract class Parameter
	{
		public event EventHandler ValueChanged;

		public ParameterStatus Status { get; set; }

		public string StatusMessage { get; set; } = string.Empty;

		internal abstract bool InRange { get; }

		internal abstract void CopyFrom(Parameter other);

		internal abstract bool ValueEquals(Parameter other);

		protected void InvokeValueChanged()
		{
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public class Parameter<T> : Parameter where T : IComparable<T>
	{
		private T value;

		public Parameter(string name, string label)
		{
		}

		public T Min { get; set; }

		public T Max { get; set; }

		public T Value
		{
			get
			{
				return value;
			}
			set
			{
				if (EqualityComparer<T>.Default.Equals(this.value, value))
					return;
				this.value = value;
				InvokeValueChanged();
			}
		}

		internal override bool InRange => Value.CompareTo(Min) >= 0 && Value.CompareTo(Max) <= 0;

		internal override void CopyFrom(Parameter other)
		{
			var source = (Parameter<T>)other;
			Min = source.Min;
			Max = source.Max;
			Value = source.Value;
			Status = source.Status;
			StatusMessage = source.StatusMessage;
		}

		internal override bool ValueEquals(Parameter other)
		{
			return other is Parameter<T> source && EqualityComparer<T>.Default.Equals(Value, source.Value);
		}
	}

	public abstract class FeatureViewModel : ICloneable
	{
		// true when a parameter's value changed, false when the model was copied
		public event Action<bool> ViewModelChanged;

		protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
		{
			FeatureId = featureId;
			ReadableName = readableName;
			FeatureVersion = featureVersion;
			FeatureIdExtension = featureIdExtension;
		}

		public string FeatureId { get; }

		public string ReadableName { get; }

		public int FeatureVersion { get; }

		public int? FeatureIdExtension { get; }

		public Dictionary<string, Parameter> Parameters { get; protected set; }

		public ViewModelCheck ValidateModelDelegate { get; protected set; }

		public ViewModelCheck CorrectModelDelegate { get; protected set; }

		public bool IsValid => Parameters.Values.All(parameter => parameter.Status != ParameterStatus.Broken);

		public abstract void InitializeParameterDictionary();

		public abstract object Clone();

		public abstract bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration);

		public virtual void Copy(FeatureViewModel model)
		{
			foreach (var pair in model.Parameters)
				Parameters[pair.Key].CopyFrom(pair.Value);
		}

		public void Validate()
		{
			foreach (var parameter in Parameters.Values)
			{
				parameter.Status = parameter.InRange ? ParameterStatus.Valid : ParameterStatus.Broken;
				parameter.StatusMessage = string.Empty;
			}
			ValidateModelDelegate?.Invoke(this);
		}

		public void CorrectModel()
		{
			CorrectModelDelegate?.Invoke(this);
			Validate();
		}

		protected bool EqualsWithParams(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
		{
			return !compareConfiguration || Parameters.All(pair => pair.Value.ValueEquals(other.Parameters[pair.Key]));
		}

		protected void SubscribeEvents()
		{
			foreach (var parameter in Parameters.Values)
				parameter.ValueChanged += OnParameterChanged;
		}

		protected void UnsubscribeEvents()
		{
			foreach (var parameter in Parameters.Values)
				parameter.ValueChanged -= OnParameterChanged;
		}

		protected void InvokeViewModelChanged(bool parameterChanged)
		{
			ViewModelChanged?.Invoke(parameterChanged);
		}

		private void OnParameterChanged(object sender, EventArgs e)
		{
			Validate();
			InvokeViewModelChanged(true);
		}
	}
}

namespace FeatureGenerics.DataHandler
{
	public class PrivilegesData
	{
	}

	public interface IFileDataHandler
	{
		bool IsDataValidForSaving();

		FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);

		FeatureData GetFeatureData(bool allowSaving);
	}

	public class FeatureData
	{
		public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
		{
			FeatureId = featureId;
			FeatureIdExtension = featureIdExtension;
			FeatureVersion = featureVersion;
		}

		public string FeatureId { get; }

		public int? FeatureIdExtension { get; }

		public int FeatureVersion { get; }

		public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
	}

	public class FeatureItemData
	{
		public string ItemName { get; set; }

		public DataTable FeatureData { get; set; }
	}

	public abstract class FeatureDataHandlerBase
	{
		private FeatureScript script;

		// the error message and its details
		public event Action<string, string> ErrorMessage;

		protected FeatureDataHandlerBase(FeatureViewModel viewModel, Utility.IFeatures feature)
		{
			Model = viewModel;
			TempModel = (FeatureViewModel)viewModel.Clone();
			FeatureId = feature.FeatureId;
		}

		public FeatureViewModel Model { get; }

		// filled by a read from the device
		public FeatureViewModel TempModel { get; }

		public string FeatureId { get; }

		public NetworkNode ReadNode { get; set; }

		public NetworkNode WriteNode { get; set; }

		public FeatureScript Script
		{
			get
			{
				return script;
			}
			set
			{
				script = value;
				script.DataReceived += HandleFeatureDataReceived;
			}
		}

		public abstract void ReadConfiguration();

		public abstract void WriteConfiguration();

		public abstract void HandleFeatureDataReceived(string featureName);

		protected void ExecuteReadWriteFunction(Action action, string itemName)
		{
			try
			{
				action();
			}
			catch (Exception exception)
			{
				InvokeErrorMessage(exception.Message, itemName);
			}
		}

		protected void InvokeErrorMessage(string errorMessage, string details)
		{
			ErrorMessage?.Invoke(errorMessage, details);
		}
	}
}

namespace FeatureGenerics.Scripts
{
	public abstract class FeatureScript
	{
		private readonly ICommunicationManager commManager;

		// the name of the item whose data a read brought
		public event Action<string> DataReceived;

		protected FeatureScript(ICommunicationManager commManager, object specialParametersObject)
		{
			this.commManager = commManager;
		}

		protected Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

		public DataTable GetData(string itemName)
		{
			return FeatureData[itemName];
		}

		public virtual List<ushort> UsedMemoryBanks()
		{
			return new List<ushort>();
		}

		protected void QueueAction(Action action, string itemName, ReadWriteStatus status, NetworkNode node)
		{
			action();
			if (status == ReadWriteStatus.Read)
				DataReceived?.Invoke(itemName);
		}

		protected void ReadMemoryBank(ushort bank, byte offset, byte length, Action<CommunicationMessage> messageHandler, NetworkNode node)
		{
			messageHandler(commManager.ReadMemoryBank(node, bank, offset, length));
		}

		protected void WriteMemoryBank(ushort bank, byte offset, byte[] data, NetworkNode node)
		{
			commManager.WriteMemoryBank(node, bank, offset, data);
		}

		protected void UnlockMemoryBank(ushort bank, NetworkNode node)
		{
			commManager.UnlockMemoryBank(node, bank);
		}

		protected void LockMemoryBank(ushort bank, NetworkNode node)
		{
			commManager.LockMemoryBank(node, bank);
		}
	}
}
