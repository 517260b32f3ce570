/*
 * Holds the tree manager's state and its public entry points: the step-type map, the running-step
 * id, the validation flags and the ribbon. The constructor creates the clipboard and subscribes to
 * its paste events. CreateTree builds the model tree from the session's steps and then the
 * view-model root. Plate, sample-group and template changes are passed on to every node and
 * followed by validation. A session update refreshes the root's state, the rules and step manager,
 * the ribbon and each step node, and validates once at the end.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol
{
	using System;
	using System.Collections.Generic;
	using System.Windows;

	using Microsoft.Practices.Prism.Events;

	using Brimerel.MIP.Platform.Domain;
	using Brimerel.MIP.UI.App.WpfUI.Common;
	using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
	using Brimerel.MIP.UI.SessionModule.General;
	using Brimerel.MIP.UI.SessionModule.ViewModels;
	using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
	using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
	using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
	using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
	using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;

	public partial class ProtocolTreeManager : TreeManager<ProtocolRootViewModel>
	{
		#region Fields
		private IProtocolRules _protocolRules;
		private IStepManager _protocolManager;
		private ISessionExecutor _sessionExecutor;
		/// <summary>
		/// Maps each step type to the view-model class created for it by
		/// CreateProtocolStepViewModel.
		/// </summary>
		private readonly Dictionary<StepType, Type> _stepTypeMap = new Dictionary<StepType, Type>
		{
			{ StepType.MeasurementPhotometric, typeof(PhotometricMeasurementViewModel) },
			{ StepType.MeasurementPhotometricMultiWavelength, typeof(PhotometricMultiWavelengthMeasurementViewModel) },
			{ StepType.MeasurementPhotometricSpectrum, typeof(PhotometricSpectrumViewModel) },
			{ StepType.MeasurementLuminometric, typeof(LuminometricMeasurementViewModel) },
			{ StepType.MeasurementLuminometricSpectrum, typeof(LuminometricSpectrumViewModel) },
			{ StepType.MeasurementFluorometricFilter, typeof(FluorometricFilterMeasurementViewModel) },
			{ StepType.MeasurementFluorometric, typeof(FluorometricMeasurementViewModel) },
			{ StepType.MeasurementFluorometricSpectrum, typeof(FluorometricSpectrumViewModel) },
			{ StepType.MeasurementTRF, typeof(TrfMeasurementViewModel) },
			{ StepType.MeasurementTRFSpectrum, typeof(TrfSpectrumViewModel) },
			{ StepType.MeasurementTRFFilter, typeof(TrfFilterMeasurementViewModel) },
			{ StepType.ExecutionBlock, typeof(ExecutionBlockViewModel) },
			{ StepType.KineticLoop, typeof(KineticLoopViewModel) },
			{ StepType.Pause, typeof(PauseViewModel) },
			{ StepType.Shake, typeof(ShakeViewModel) },
			{ StepType.PlateIn, typeof(PlateInViewModel) },
			{ StepType.PlateOut, typeof(PlateOutViewModel) },
			{ StepType.AreaDefinition, typeof(AreaDefinitionViewModel) },
			{ StepType.Dispense, typeof(DispenseViewModel) },
			{ StepType.AlphaMeasurement, typeof(AlphaMeasurementViewModel) },
			{ StepType.MeasurementPLC, typeof(PLCMeasurementViewModel) }
		};
		/// <summary>
		/// Id of the step whose node is shown as executing; Guid.Empty means none.
		/// </summary>
		private Guid _runningStep = Guid.Empty;
		private bool _validating = false;
		private bool _isValidationPending = false;
		private bool _isValid;
		private CategoryModel _ribbon;
		#endregion

		#region Constructor & Destructor

		public ProtocolTreeManager(Session session, ISessionFacade facade, IEventAggregator eventAggregator, ISessionExecutor sessionExecutor, Guid rootViewId)
			:base(session, facade, eventAggregator, rootViewId)
		{
			_sessionExecutor = sessionExecutor;
			this.Clipboard = new ProtocolTreeClipboard();
			this.Clipboard.StepCopyPasted += this.Clipboard_StepCopyPasted;
			this.Clipboard.StepCutPasted += this.Clipboard_StepCutPasted;
			// Runs after _sessionExecutor is assigned, because the setter calls it.
			this.IsProtocolValid = true;
		}
		#endregion

		#region Tree
		public override ProtocolRootViewModel CreateTree()
		{
			var session = Session;
			// Nodes receive the current _protocolRules and _protocolManager, which stay null until
			// ProtocolRules is first set.
			this.ProtocolTree = TreeHelper.CreateTree<ProtocolStep>(session.Protocol.ProtocolSteps);
			this.RootNode = this.CreateProtocolTree(session.Protocol, this.ProtocolTree.Roots);
			return this.RootNode;
		}

		public void PlatesChanged(PlateLayout layout)
		{
			foreach (var node in this.RootNode.Flatten())
			{
				node.PlatesChanged(layout);
			}

			this.Validate(updateIsDirty: true);
		}

		public void SampleGroupsChanged(PlateLayout layout)
		{
			foreach (var node in this.RootNode.Flatten())
			{
				node.SampleGroupsChanged(layout);
			}

			this.Validate(updateIsDirty: true);
		}

		public void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged)
		{
			this.UpdateRibbon();
			foreach (var node in this.RootNode.Flatten())
			{
				node.UpdatePlateTemplate(plateTemplate, platesChanged);
			}

			// The dirty state is updated only when the plates themselves did not change.
			this.Validate(updateIsDirty: !platesChanged);
		}

		public void OnLayoutContentChange()
		{
			this.Validate();
		}

		public bool CopyStep()
		{
			if (this.SelectedNode == null)
			{
				return false;
			}

			return this.Clipboard.Copy(this.SelectedNode);
		}

		public bool CutStep()
		{
			if (this.SelectedNode == null)
			{
				return false;
			}

			return this.Clipboard.Cut(this.SelectedNode);
		}

		public bool PasteStep()
		{
			var copiedViewModel = this.Clipboard.Node as IProtocolStepViewModel;
			var copiedStep = copiedViewModel != null ? copiedViewModel.GetModel<ProtocolStep>() : null;
			if (copiedStep == null || this.SelectedNode == null)
			{
				return false;
			}

			var parentNode = this.FindParentNodeForAdding(this._protocolManager, copiedStep.Type, this.SelectedNode);
			// The selected node becomes the paste anchor only when it is a direct child of the
			// chosen parent; otherwise null is passed. The parent may also be null when no
			// suitable one is found.
			var afterNode = this.SelectedNode.Parent == parentNode ? this.SelectedNode : null;
			return this.Clipboard.Paste(parentNode, afterNode);
		}

		public void OnInstrumentChanged()
		{
			if (this._protocolRules != null)
			{
				// The same rules object is assigned again so that the setter rebuilds the step
				// manager and pushes both to every node.
				this._protocolRules.RefreshRules();
				this.ProtocolRules = this._protocolRules;
				this.UpdateRibbon();
				this.Validate();
			}
		}
		#endregion

		#region SessionViewModel
		protected override void OnSessionUpdated()
		{
			var root = RootNode;
			if (root == null)
			{
				return;
			}

			root.UpdateModel(Session.Protocol);
			// The tree is editable only when the session is not executing or executed, not locked,
			// and has neither the NoPlate nor the NotSaved flag.
			root.IsEnabled = !Session.IsExecutingOrExecuted && !Session.IsLocked && !Session.State.HasFlag(SessionState.NoPlate) && !Session.State.HasFlag(SessionState.NotSaved);
			root.IsVerificationEnabled = Session.Verification;

			// The rules, and with them the step manager, are replaced before the ribbon is rebuilt
			// and the nodes are updated, so both use the new manager.
			this.ProtocolRules = SessionFacade.GetProtocolRules(Session);
			this.CreateProtocolRibbon();

			foreach (var step in Session.Protocol.ProtocolSteps)
			{
				this.UpdateNode(step);
			}

			this.Validate();
		}

		protected override void OnSessionSigned()
		{
			var root = RootNode;
			if (root == null)
			{
				return;
			}

			root.IsEnabled = !Session.IsExecutingOrExecuted && !Session.IsLocked && !Session.State.HasFlag(SessionState.NoPlate) && !Session.State.HasFlag(SessionState.NotSaved);
			root.IsVerificationEnabled = Session.Verification;
			foreach (var step in Session.Protocol.ProtocolSteps)
			{
				var node = GetNode<IProtocolStepViewModel>(step.Id);
				if (node != null)
				{
					node.IsEnabled = root.IsEnabled;
					// While verification is on and the session has not been executed, every node
					// allows verification; otherwise verification follows the enabled state.
					if (this.ProtocolRules != null && this.ProtocolRules.CurrentSession.Verification
						&& !this.ProtocolRules.CurrentSession.IsExecuted)
					{
						node.IsVerificationEnabled = true;
					}
					else
					{
						node.IsVerificationEnabled = root.IsEnabled;
					}

					node.SessionSigned(this.Session);
				}
			}
		}
		#endregion

		#region ReaderExtendedSessionViewModel
		protected override void SetProtocolStepNodeRunning(Guid id)
		{
			// Only one node is marked executing at a time. The previous one is cleared before the
			// new one is set, and Guid.Empty just clears it.
			if (this._runningStep == id)
			{
				return;
			}

			if (this._runningStep != Guid.Empty)
			{
				this.GetNode<IProtocolStepViewModel>(this._runningStep).IsExecuting = false;
			}

			if (id != Guid.Empty)
			{
				this.GetNode<IProtocolStepViewModel>(id).IsExecuting = true;
			}

			this._runningStep = id;
		}

		protected override void OnChildrenOrderChanged(IBaseTreeViewModel parent)
		{
			base.OnChildrenOrderChanged(parent);
			// Movability is refreshed after the base reorder so that it reflects the new sibling
			// order.
			this.UpdateProtocolStepsMovability(parent);
		}
		#endregion
	}
}
