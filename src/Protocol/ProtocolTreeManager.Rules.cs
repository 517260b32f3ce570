/*
 * Keeps a view-model tree of protocol steps in step with the step manager (_protocolManager) and
 * the session's protocol. Every edit (add, delete, move up or down, drag-drop move, cut or copy
 * paste) is first applied to the step manager. The matching view-model nodes are then created,
 * removed or relocated, the move-up/move-down flags are refreshed, and the tree is validated
 * again. Validation combines the root's check with every step's check and publishes the result
 * through IsProtocolValid, which makes the session executor re-evaluate its commands. Per-step
 * event handlers are attached when a node is created and detached on removal and in Dispose.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using GongSolutions.Wpf.DragDrop;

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
	using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;

	public partial class ProtocolTreeManager : TreeManager<ProtocolRootViewModel>
	{
		#region Properties

		/// <summary>
		/// The setter notifies the session executor on every assignment, even when the value does
		/// not change, so it must not run before _sessionExecutor is set.
		/// </summary>
		public bool IsProtocolValid
		{
			get
			{
				return this._isValid;
			}

			private set
			{
				this._isValid = value;
				this._sessionExecutor.ReEvaluateCanExecute(true);
			}
		}

		public bool CanExecuteProtocol
		{
			get
			{
				// An empty protocol (no top-level steps) cannot be executed even when it is valid.
				return IsProtocolValid && this.RootNode.Children.Any();
			}
		}

		/// <summary>
		/// Gets the clipboard used to copy, cut and paste protocol steps.
		/// </summary>
		public ProtocolTreeClipboard Clipboard
		{
			get;
			private set;
		}

		public IStepManager ProtocolManager
		{
			get
			{
				return _protocolManager;
			}

			protected set
			{
				this._protocolManager = value;
			}
		}

		public Tree<ProtocolStep> ProtocolTree
		{
			get;
			set;
		}

		public IProtocolRules ProtocolRules
		{
			get
			{
				return this._protocolRules;
			}

			private set
			{
				this._protocolRules = value;
				// Setting the rules rebuilds the step manager from the session's protocol and
				// re-initializes the clipboard with it, so Clipboard must already exist (it is
				// created in the constructor).
				this._protocolManager = SessionFacade.GetProtocolManager(Session.Protocol, this._protocolRules);
				this.Clipboard.Initialize(this._protocolManager);

				if (this.RootNode != null)
				{
					this.RootNode.ProtocolRules = this._protocolRules;
					this.RootNode.IsBusy = false;
					// Every descendant step node gets the new rules and manager, so none keeps a
					// reference to the previous manager; the busy flags are cleared at the same
					// time.
					foreach (IProtocolStepViewModel node in RootNode.Children.Flatten())
					{
						node.ProtocolRules = this._protocolRules;
						node.ProtocolManager = this._protocolManager;
						node.IsBusy = false;
					}

					this.UpdateProtocolStepsMovability();
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Guards against re-entry: a call made while a validation is running only sets
		/// _isValidationPending and returns. When the running pass ends it runs exactly one more
		/// pass without a dirty update, however many calls arrived. Nothing happens while the root
		/// node or the rules are null.
		/// </summary>
		private void Validate(bool updateIsDirty = false)
		{
			if (this.RootNode != null && this._protocolRules != null)
			{
				if (this._validating)
				{
					this._isValidationPending = true;
					return;
				}

				this._validating = true;
				this._isValidationPending = false;

				var treeValid = this.RootNode.ValidateProtocolRoot();

				// The step ids are copied into a list first, so the loop walks a fixed set of ids;
				// steps without a view-model node are skipped.
				var cachedSteps = Session.Protocol.ProtocolSteps.Select(p => p.Id).ToList();
				foreach (var step in cachedSteps)
				{
					var stepViewModel = GetNode<IProtocolStepViewModel>(step);
					if (stepViewModel != null)
					{
						// &= does not short-circuit, so every step still runs its own validation
						// after an earlier step has failed.
						treeValid &= stepViewModel.ValidateProtocolStep();
					}
				}

				if (updateIsDirty)
				{
					this._sessionExecutor.UpdateIsDirty();
				}

				// The result is published while _validating is still true, so any Validate
				// triggered by the executor's re-evaluation is deferred as pending instead of
				// nesting.
				this.IsProtocolValid = treeValid;
				this._validating = false;
				if (this._isValidationPending)
				{
					this.Validate(false);
				}
			}
		}

		private void UpdateRibbon()
		{
			if (_ribbon != null)
			{
				DispatcherHelper.Execute(() => _ribbon.Update(ProtocolRules));
			}
		}

		/// <summary>
		/// Derives the parent and sister ids exactly as MoveStepTo does and asks the step manager.
		/// The answer is false unless both the dragged item and the drop target are step view
		/// models.
		/// </summary>
		public bool CanMoveStepTo(object step, object to, RelativeInsertPosition insertPosition)
		{
			var protocolStepViewModel = step as IProtocolStepViewModel;
			if (protocolStepViewModel != null)
			{
				var targetProtocolStepViewModel = to as IProtocolStepViewModel;
				if (targetProtocolStepViewModel != null)
				{
					IProtocolStepViewModel parentStep;
					var parentId = this.GetParentId(insertPosition, targetProtocolStepViewModel, out parentStep);
					var afterStepId = this.GetSisterId(insertPosition, parentStep, targetProtocolStepViewModel);

					return this.ProtocolManager.CanMoveStep(protocolStepViewModel.ProtocolStep.Id, parentId, afterStepId);
				}
			}

			return false;
		}

		/// <summary>
		/// The model is moved first, then the node is relocated to match it, and the validation
		/// also updates the session's dirty state.
		/// </summary>
		public void MoveStepTo(object step, object to, RelativeInsertPosition insertPosition)
		{
			var protocolStepViewModel = step as IProtocolStepViewModel;
			if (protocolStepViewModel != null)
			{
				var targetProtocolStepViewModel = to as IProtocolStepViewModel;
				if (targetProtocolStepViewModel != null)
				{
					IProtocolStepViewModel parentStep = null;

					var parentId = this.GetParentId(insertPosition, targetProtocolStepViewModel, out parentStep);
					var afterStepId = this.GetSisterId(insertPosition, parentStep, targetProtocolStepViewModel);

					this.ProtocolManager.MoveStep(protocolStepViewModel.ProtocolStep.Id, parentId, afterStepId);

					this.UpdateNodeLocation(protocolStepViewModel.ProtocolStep);

					this.Validate(updateIsDirty: true);
				}
			}
		}

		/// <summary>
		/// The out parent is always the target's parent, even for a centre drop, because
		/// GetSisterId needs the target's sibling list. A target whose parent is not a step view
		/// model yields Guid.Empty as the parent id.
		/// </summary>
		private Guid GetParentId(RelativeInsertPosition insertPosition, IProtocolStepViewModel targetStep, out IProtocolStepViewModel parentStep)
		{
			// default: add inside the same parent: use the parent ID
			parentStep = targetStep.Parent as IProtocolStepViewModel;
			var parentId = parentStep != null ? parentStep.ProtocolStep.Id : Guid.Empty;

			// if we are dropped on the node: add inside the target node: use the target as parent.
			if (insertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
			{
				parentId = targetStep.ProtocolStep.Id;
			}

			return parentId;
		}

		/// <summary>
		/// Example: parent children [A, B, C] with target B. BeforeTargetItem gives index 1 and
		/// sister A. With target A, index 0 gives Guid.Empty. AfterTargetItem with target B gives B
		/// itself. A centre drop always returns Guid.Empty.
		/// </summary>
		private Guid GetSisterId(RelativeInsertPosition insertPosition, IProtocolStepViewModel parentStep, IProtocolStepViewModel targetStep)
		{
			if (insertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
			{
				return Guid.Empty;
			}

			// if we are dropped on the upper quarter of the node, move before the target --> sibling for move
			// is in front of the target. if the target is the first step in the parent, use "empty" as sister ID
			// if we are dropped on the lower quarter of the node, move after the target --> sibling for move
			// is the target itself.
			var targetSteps = parentStep == null ? RootNode.Children.Cast<IProtocolStepViewModel>().ToList() : parentStep.Children.Cast<IProtocolStepViewModel>().ToList();
			var sisterId = Guid.Empty;
			var index = targetSteps.IndexOf(targetStep);
			// AfterTargetItem is compared by equality, not HasFlag. An index of -1 (target not
			// among the siblings) also yields Guid.Empty unless the position is exactly
			// AfterTargetItem.
			if (index > 0 || insertPosition == RelativeInsertPosition.AfterTargetItem)
			{
				sisterId = insertPosition == RelativeInsertPosition.AfterTargetItem ? targetStep.ProtocolStep.Id : targetSteps[index - 1].ProtocolStep.Id;
			}

			return sisterId;
		}

		private ProtocolRootViewModel CreateProtocolTree(Protocol protocol, IEnumerable<Node<ProtocolStep>> steps)
		{
			// The root starts busy; the ProtocolRules setter clears that flag later. The root's
			// ModelChanged triggers validation with a dirty update.
			var root = new ProtocolRootViewModel(protocol, ViewId)
			{
				Parent = null,
				Name = Resources.SessionModule.ProtocolHeader,
				IsBusy = true,
				OnSelected = OnNodeSelected,
			};

			root.ModelChanged += this.OnProtocolRootValidateRequired;

			foreach (var step in steps)
			{
				// wasAdded is false here, so building the initial tree raises no node-added
				// notifications and makes no movability updates.
				this.CreateProtocolStepViewModelsRecursively(step, root, false);
			}

			return root;
		}

		private IProtocolStepViewModel CreateProtocolStepViewModel(ProtocolStep step, IBaseTreeViewModel parent)
		{
			Type stepType;
			// A step type missing from _stepTypeMap makes this throw, so each new step type needs
			// an entry there.
			if (!this._stepTypeMap.TryGetValue(step.Type, out stepType))
			{
				throw new NotImplementedException(string.Format("Protocol step view model for step type '{0}' not yet implemented", step.Type));
			}

			// The mapped type must have a constructor that takes (step, ViewId).
			IProtocolStepViewModel protocolStepViewModel = (IProtocolStepViewModel)Activator.CreateInstance(stepType, step, this.ViewId);
			protocolStepViewModel.Id = step.Id;
			protocolStepViewModel.SessionExecutor = this._sessionExecutor;
			// The step's order number is used as the insert index, so siblings must be created in
			// an order where that index never exceeds the parent's current child count.
			parent.Children.Insert(step.OrderNumber, protocolStepViewModel);
			protocolStepViewModel.Parent = parent;
			parent.ChildrenChanged();
			protocolStepViewModel.OnSelected = OnNodeSelected;
			protocolStepViewModel.Ribbon = parent.Ribbon;
			protocolStepViewModel.ProtocolManager = _protocolManager;
			protocolStepViewModel.ProtocolRules = this._protocolRules;

			this.AddProtocolStepEventHandlers(protocolStepViewModel);

			return protocolStepViewModel;
		}

		/// <summary>
		/// Builds nodes depth-first, parent before children, and passes wasAdded down to every
		/// descendant. When wasAdded is true (pasted steps), each node is also wired to the session
		/// or plate template, movability is refreshed, node-added is raised and its busy flag is
		/// cleared.
		/// </summary>
		private void CreateProtocolStepViewModelsRecursively(Node<ProtocolStep> step, IBaseTreeViewModel parentNode, bool wasAdded)
		{
			IBaseTreeViewModel protocolStepViewModel = this.CreateProtocolStepViewModel(step.Current, parentNode);
			if (wasAdded)
			{
				if (protocolStepViewModel is AreaDefinitionViewModel)
				{
					((AreaDefinitionViewModel)protocolStepViewModel).SetSession(Session, SessionFacade);
				}

				if (protocolStepViewModel is IMultiPointMeasurementStepViewModel)
				{
					((IMultiPointMeasurementStepViewModel)protocolStepViewModel).SetupWellGrid(Session.PlateLayout.DefaultPlateTemplate);
					((IMultiPointMeasurementStepViewModel)protocolStepViewModel).UpdateWellGridSelection();
				}
				
				this.UpdateProtocolStepsMovability(parentNode);
				this.OnNodeAdded(protocolStepViewModel);
				protocolStepViewModel.IsBusy = false;
			}
			
			foreach (var sessionChild in step.Childs)
			{
				this.CreateProtocolStepViewModelsRecursively(sessionChild, protocolStepViewModel, wasAdded);
			}
		}

		private void OnAddProtocolStep(StepType type)
		{
			// With nothing selected the root is used. When FindParentNodeForAdding finds no
			// suitable parent, nothing is added.
			IBaseTreeViewModel selectedNode = this.SelectedNode ?? this.RootNode;
			var parentNode = this.FindParentNodeForAdding(this._protocolManager, type, selectedNode);
			if (parentNode == null)
			{
				return;
			}

			this.AddProtocolStepAndCorrespondingNode(type, parentNode);
		}

		private void AddProtocolStepAndCorrespondingNode(StepType type, IBaseTreeViewModel parent)
		{
			// The default name is derived from the existing steps. The new step is then looked up
			// by id in the session protocol, and Single throws unless exactly one step matches.
			var name = StepNameProvider.GetDefaultName<ProtocolStep>(type, Session.Protocol.ProtocolSteps);
			var newStepId = this._protocolManager.AddStep(type, name, parent.Id, Guid.Empty);
			var step = Session.Protocol.ProtocolSteps.Single(p => p.Id == newStepId);

			this.AddProtocolStepNode(step, parent, true);
		}

		/// <summary>
		/// allowValidation is false when the node is added while the tree is being refreshed from a
		/// session update, because that path validates once at the end.
		/// </summary>
		private void AddProtocolStepNode(ProtocolStep step, IBaseTreeViewModel parentNode, bool allowValidation)
		{
			var protocolStepViewModel = this.CreateProtocolStepViewModel(step, parentNode) as BaseTreeViewModel;
			if (protocolStepViewModel is AreaDefinitionViewModel)
			{
				((AreaDefinitionViewModel)protocolStepViewModel).SetSession(Session, SessionFacade);
			}

			bool validate = true;
			if (protocolStepViewModel is IMultiPointMeasurementStepViewModel)
			{
				((IMultiPointMeasurementStepViewModel)protocolStepViewModel).SetupWellGrid(Session.PlateLayout.DefaultPlateTemplate);
				((IMultiPointMeasurementStepViewModel)protocolStepViewModel).UpdateWellGridSelection();
				// A multi-point measurement step is validated on add only when it is a
				// fluorometric filter measurement.
				validate = protocolStepViewModel is FluorometricFilterMeasurementViewModel;
			}

			protocolStepViewModel.IsBusy = false;
			this.UpdateProtocolStepsMovability(parentNode);
			this.OnNodeAdded(protocolStepViewModel);

			if (allowValidation && validate)
			{
				this.Validate();
			}
		}

		private void OnProtocolStepValidateRequired(object sender, EventArgs e)
		{
			// The dirty state is updated only when the session is loaded and active.
			this.Validate(updateIsDirty: this.SessionLoaded && _sessionExecutor.IsSessionActive());
		}

		/// <summary>
		/// Disabled nodes are ignored. Deletion is confirmed only when the executor is a
		/// SessionViewModel; otherwise the step is removed at once.
		/// </summary>
		private async void OnProtocolStepRemoveRequested(object sender, EventArgs e)
		{
			var node = sender as IProtocolStepViewModel;
			var parent = node.Parent;
			if (!node.IsEnabled)
			{
				return;
			}

			var svm = this._sessionExecutor as SessionViewModel;
			if (svm != null)
			{
				bool? deleteNodeConfirmed = null;
				// The confirmation is asked again until it returns a non-null answer.
				while (!deleteNodeConfirmed.HasValue)
				{
					deleteNodeConfirmed = await svm.ConfirmStepDeletion(node.Name);
				}

				// was node deletion confirmed? if not, cancel removal 
				if (!deleteNodeConfirmed.Value)
				{
					return;
				}
			}

			// The parent was captured above, before the node leaves the tree, so the movability of
			// its remaining siblings can still be refreshed. Handlers are detached and nodes
			// removed before the model step is deleted.
			this.RemoveProtocolStepEventHandlers(node);
			this.RemoveNodeAndChildren(node);

			this._protocolManager.DeleteStep(node.Id);

			this.UpdateProtocolStepsMovability(parent);

			this.Validate();
		}

		private void CreateProtocolRibbon()
		{
			if (this._ribbon != null)
			{
				this._ribbon.Dispose();
			}

			// The old ribbon is disposed before a new one is built. Its add, execute and abort
			// commands are bound to this manager and the session executor.
			this._ribbon = ProtocolRibbonCategories.GetProtocolCategoryViewModel(
				this._protocolRules,
				this.OnAddProtocolStep,
				_ => this._sessionExecutor.CanAddProtocolSteps(),
				this._sessionExecutor.ExecuteSession,
				this._sessionExecutor.CanExecuteSession,
				this._sessionExecutor.AbortSession,
				this._sessionExecutor.CanAbortSession);

			// Every node, the root included, gets the new ribbon, and the selected node is
			// selected again so the ribbon reflects it.
			List<IBaseTreeViewModel> nodes = RootNode.Flatten().ToList();
			nodes.ForEach(x => x.Ribbon = _ribbon);

			// select node after creating a new ribbon
			var node = nodes.FirstOrDefault(x => x.IsSelected);
			if (node != null)
			{
				this.OnNodeSelected(node);
			}
		}

		private void OnProtocolStepMoveDownRequested(object sender, EventArgs e)
		{
			var viewModel = sender as IProtocolStepViewModel;
			var node = viewModel.GetModel<ProtocolStep>();
			if (node != null && viewModel.IsEnabled)
			{
				// The model step is moved first; the node is then relocated to the model's new
				// position and the tree is validated.
				this._protocolManager.MoveDown(viewModel.Id);

				UpdateNodeLocation(node);

				Validate();
			}
		}

		private void OnProtocolStepMoveUpRequested(object sender, EventArgs e)
		{
			var viewModel = sender as IProtocolStepViewModel;
			var node = viewModel.GetModel<ProtocolStep>();
			if (node != null && viewModel.IsEnabled)
			{
				_protocolManager.MoveUp(viewModel.Id);

				this.UpdateNodeLocation(node);

				this.Validate();
			}
		}

		/// <summary>
		/// With no parent the whole tree is refreshed; otherwise only the parent's direct children.
		/// Nodes that are not step view models, or that have no model, are skipped.
		/// </summary>
		private void UpdateProtocolStepsMovability(IBaseTreeViewModel parent = null)
		{
			var children = parent == null ? this.RootNode.Flatten() : parent.Children;

			foreach (var child in children)
			{
				var childViewModel = child as IProtocolStepViewModel;
				var childModel = childViewModel != null ? childViewModel.GetModel<ProtocolStep>() : null;
				if (childModel != null)
				{
					childViewModel.CanMoveDown = this._protocolManager.CanMoveDown(childModel.Id);
					childViewModel.CanMoveUp = this._protocolManager.CanMoveUp(childModel.Id);
				}
			}
		}

		private void OnProtocolStepBeingEditedChanged(object sender, EventArgs e)
		{
			var editableName = sender as EditableNameViewModel;
			// The rename is reported only when editing ends, not when it starts.
			if (editableName.IsBeingEdited)
			{
				return;
			}

			var node = editableName.Item as IBaseTreeViewModel;
			if (node != null)
			{
				this.OnNodeRenamed(node);
			}
		}

		private void OnStepCutPasted(Guid stepId)
		{
			// After a cut-paste the step manager has already moved the step, so only the node's
			// location is updated. A step the manager no longer knows is ignored.
			var step = this._protocolManager.GetStep(stepId);
			if (step == null)
			{
				return;
			}

			this.UpdateNodeLocation(step);
			this.Validate();
		}

		private void OnStepCopyPasted(Guid copiedStepId, Guid pastedStepId)
		{
			var pastedStep = (ProtocolStep)this._protocolManager.GetStep(pastedStepId);
			if (pastedStep == null)
			{
				return;
			}

			// Collects the pasted step's descendants and builds a subtree, then creates nodes for
			// it with wasAdded set under the pasted step's parent node, or under the root for a
			// top-level step.
			var children = new List<Step>();
			Session.Protocol.GetChildren(pastedStep, children, true, true, false);
			var protocolSteps = children.ConvertAll(x => (ProtocolStep)x);
			var tree = TreeHelper.CreateTree<ProtocolStep>(pastedStep, protocolSteps);

			var parentStep = pastedStep.Parent;
			IBaseTreeViewModel parentNode = parentStep == null ? this.RootNode : this.GetNode<IBaseTreeViewModel>(parentStep.Id);
			foreach (var root in tree.Roots)
			{
				this.CreateProtocolStepViewModelsRecursively(root, parentNode, true);
			}

			var copiedNode = this.GetNode<IBaseTreeViewModel>(copiedStepId);
			// The pasted node is named by formatting the copied node's current name.
			this.GetNode<IBaseTreeViewModel>(pastedStepId).Name = string.Format(Resources.SessionModule.CopyPasteName, copiedNode.Name);

			this.UpdateProtocolStepsMovability();
			this.Validate();
		}

		private void UpdateNode(ProtocolStep step)
		{
			// A step without a node is passed to AddMissingNode, which accepts PLC measurement
			// steps only.
			var node = this.GetNode<IProtocolStepViewModel>(step.Id);
			if (node == null)
			{
				this.AddMissingNode(step);
				return;
			}

			node.UpdateModel(step);

			if (node is AreaDefinitionViewModel)
			{
				((AreaDefinitionViewModel)node).SetSession(Session, SessionFacade);
				if (node.IsBusy)
				{
					node.IsBusy = false;
				}
			}

			if (node is IMultiPointMeasurementStepViewModel)
			{
				((IMultiPointMeasurementStepViewModel)node).SetupWellGrid(Session.PlateLayout.DefaultPlateTemplate);
				((IMultiPointMeasurementStepViewModel)node).UpdateWellGridSelection();
				node.IsBusy = false;
			}
		}

		private void AddMissingNode(ProtocolStep step)
		{
			// Any other step type without a node throws, as does a PLC step whose parent node
			// cannot be found. A PLC step with an empty name gets a default name.
			if (step.Type != StepType.MeasurementPLC)
			{
				throw new Exception("Only PLC measurement steps are allowed to be created while updating the tree. Tree node is missing.");
			}

			IBaseTreeViewModel parentNode = step.Parent == null ? this.RootNode : this.GetNode<IBaseTreeViewModel>(step.Parent.Id);
			if (parentNode == null)
			{
				throw new Exception("Cannot add PLC node, parent node not found");
			}

			if (string.IsNullOrEmpty(step.Name))
			{
				step.Name = StepNameProvider.GetDefaultName<ProtocolStep>(step.Type, Session.Protocol.ProtocolSteps);
			}

			this.AddProtocolStepNode(step, parentNode, false);
		}

		private void Clipboard_StepCopyPasted(object sender, PasteEventArgs e)
		{
			this.OnStepCopyPasted(e.CutCopyStepId, e.PastedStepId);
		}

		private void Clipboard_StepCutPasted(object sender, PasteEventArgs e)
		{
			this.OnStepCutPasted(e.PastedStepId);
		}

		private void OnProtocolRootValidateRequired(object sender, EventArgs e)
		{
			this.Validate(updateIsDirty: true);
		}

		private void AddProtocolStepEventHandlers(IProtocolStepViewModel protocolStepViewModel)
		{
			protocolStepViewModel.ModelChanged += this.OnProtocolStepValidateRequired;
			protocolStepViewModel.RemoveRequested += this.OnProtocolStepRemoveRequested;
			protocolStepViewModel.MoveDownRequested += this.OnProtocolStepMoveDownRequested;
			protocolStepViewModel.MoveUpRequested += this.OnProtocolStepMoveUpRequested;
			// ModelChanged has two subscribers: one validates, the other forwards the change to
			// OnNodeChanged.
			protocolStepViewModel.ModelChanged += this.OnProtocolStepModelChanged;
			protocolStepViewModel.EditableName.IsBeingEditedChanged += this.OnProtocolStepBeingEditedChanged;
		}

		private void RemoveProtocolStepEventHandlers(IProtocolStepViewModel protocolStepViewModel)
		{
			protocolStepViewModel.ModelChanged -= this.OnProtocolStepValidateRequired;
			protocolStepViewModel.RemoveRequested -= this.OnProtocolStepRemoveRequested;
			protocolStepViewModel.MoveDownRequested -= this.OnProtocolStepMoveDownRequested;
			protocolStepViewModel.MoveUpRequested -= this.OnProtocolStepMoveUpRequested;
			protocolStepViewModel.ModelChanged -= this.OnProtocolStepModelChanged;
			// EditableName is checked for null here, while AddProtocolStepEventHandlers assumes it
			// is set.
			if (protocolStepViewModel.EditableName != null)
			{
				protocolStepViewModel.EditableName.IsBeingEditedChanged -= this.OnProtocolStepBeingEditedChanged;
			}
		}

		private void OnProtocolStepModelChanged(object sender, EventArgs e)
		{
			var changedViewModel = sender as IProtocolStepViewModel;
			if (changedViewModel != null)
			{
				// Only these view-model types forward their model changes. PhotometricMeasurement,
				// PlateIn, PlateOut and PLCMeasurement view models are not listed and only trigger
				// validation.
				if (changedViewModel is AlphaMeasurementViewModel ||
					changedViewModel is AreaDefinitionViewModel ||
					changedViewModel is DispenseViewModel ||
					changedViewModel is ExecutionBlockViewModel ||
					changedViewModel is FluorometricMeasurementViewModel ||
					changedViewModel is FluorometricFilterMeasurementViewModel ||
					changedViewModel is FluorometricSpectrumViewModel ||
					changedViewModel is KineticLoopViewModel ||
					changedViewModel is PauseViewModel ||
					changedViewModel is PhotometricMultiWavelengthMeasurementViewModel ||
					changedViewModel is PhotometricSpectrumViewModel ||
					changedViewModel is LuminometricMeasurementViewModel ||
					changedViewModel is LuminometricSpectrumViewModel ||
					changedViewModel is ShakeViewModel ||
					changedViewModel is TrfMeasurementViewModel ||
					changedViewModel is TrfFilterMeasurementViewModel ||
					changedViewModel is TrfSpectrumViewModel)
				{
					this.OnNodeChanged(changedViewModel);
				}
			}
		}

		public override void Dispose()
		{
			// Handlers are detached from every step node before the root is disposed; the ribbon
			// and the clipboard subscriptions are released after it.
			this.RootNode.Children.Flatten().ToList().ForEach(x => this.RemoveProtocolStepEventHandlers(x as IProtocolStepViewModel));
			this.RootNode.Dispose();

			if (this._ribbon != null)
			{
				this._ribbon.Dispose();
			}

			this.Clipboard.StepCopyPasted -= this.Clipboard_StepCopyPasted;
			this.Clipboard.StepCutPasted -= this.Clipboard_StepCutPasted;
		}
		#endregion
	}
}
