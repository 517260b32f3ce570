/*
 * Backs the report and export panel of a session. It keeps a tree of report sections, and the
 * Result section in that tree mirrors the protocol and result steps of the session tree. It also
 * holds the settings for saving, emailing, printing and verification output. CreateReportSections,
 * Update and the OnNode* handlers of the session tree all feed AddExportResultItem, which places
 * each item and then republishes the top-level Children through UpdateExportResultList. Drag and
 * drop reorders top-level sections under the rules in CanMove. File names flow through the
 * FileName setter into per-mode stores, and a ValidationHandlerEngine checks the file name, the
 * email settings and the template, reporting through INotifyDataErrorInfo.
 */
using DevExpress.Xpf.Core;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using ISessionFacade = Brimerel.MIP.Platform.Domain.ISessionFacade;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.General;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.UI.SessionModule.Resources;
using ProtocolStep = Brimerel.MIP.Platform.Domain.ProtocolStep;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Summary
{
    /// <summary>
    /// ReportSections holds one root node of type Report. Its Children are the top-level sections,
    /// and ReportResultSections is the Result section among them, with the step items nested below
    /// it.
    /// </summary>
    public class SummaryRootViewModel : BaseTreeViewModel, IDropTarget, INotifyDataErrorInfo
    {
        /// <summary>
        /// Pseudo-property name for errors that concern the whole object. GetErrors returns every
        /// error for it, and NotifyAllErrorsChanged raises ErrorsChanged with it.
        /// </summary>
        private static readonly string HasErrorsPropertyName = "HasErrors";

        /// <summary>
        /// Static, so every instance shares it. SetExportPath stores here the last folder derived
        /// from FileName or VerificationFileName, and the save dialog starts in it while that
        /// folder still exists.
        /// </summary>
        private static string _exportPath = null;

        /// <summary>
        /// Called with the path of the chosen verification template once the dialogs in
        /// GetVerificationTargetPath have finished.
        /// </summary>
        private readonly Action<string> _validateExcelVerificationFile;

        private readonly IAuthorization _authorization;

        /// <summary>
        /// Result steps that the first pass of CreateReportSections could not place, because their
        /// parent item was not yet in the tree. The list is recreated on each call.
        /// </summary>
        private List<ResultStep> _retryImportList;

        /// <summary>
        /// Holds validation handlers keyed by property name. Its ViewModelPropertyValidated event
        /// drives ErrorsChanged through OnPropertyValidated.
        /// </summary>
        private ValidationHandlerEngine<ValidationError> _validationHandlerEngine;

        /// <summary>
        /// Tells SearchParentStep what to do with a matched node. Add nests the child under the
        /// node and puts the node back; any other mode leaves the node removed.
        /// </summary>
        private enum UpdateMode
        {
            None,
            Add,
            Remove,
            Rename
        }

        #region summary_rootviewmodel_properties
        /// <summary>
        /// Notify data binding via the INotifyDataErrorInfo.GetErrors method when this event is triggered
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// True while the engine holds any validation error, for any property.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _validationHandlerEngine.HasValidationErrors();
            }
        }

        public bool IsViewEnabled
        {
            get { return Get<bool>("IsViewEnabled"); }
            set { Set(value, "IsViewEnabled"); }
        }

        /// <summary>
        /// Set by the constructor. VerificationGroupBoxEnabled and the placeholder check in
        /// IsPlaceHolderValid read it.
        /// </summary>
        public Session Session { get; set; }

        public ObservableCollection<ReportSectionSelectionViewModel> ReportSections { get; set; }

        public ReportSectionSelectionViewModel ReportResultSections { get; set; }

        public PlateLayout PlateLayout { get; set; }

        /// <summary>
        /// Toggling this resets the target through SetDefaultFileName, so a custom file name typed
        /// earlier is replaced by the default in either direction.
        /// </summary>
        public bool IsSaveToChecked
        {
            get { return Get<bool>("IsSaveToChecked"); }
            set
            {
                Set(value, "IsSaveToChecked");

                if (SessionXmlDataUpdate != null)
                {
                    SessionXmlDataUpdate(true);
                }
                SetDefaultFileName();
            }
        }

        public bool IsEmailChecked
        {
            get { return Get<bool>("IsEmailChecked"); }
            set
            {
                Set(value, "IsEmailChecked");

                // Email errors count only while email is checked (see EmailValidationHandler), so
                // checking or unchecking re-runs all handlers at once.
                _validationHandlerEngine.RunValidationHandlers();

               
                if (SessionXmlDataUpdate != null)
                {
                    SessionXmlDataUpdate(true);
                }
            }
        }

        public bool IsPrintChecked
        {
            get { return Get<bool>("IsPrintChecked"); }
            set
            {
                Set(value, "IsPrintChecked");

                if (SessionXmlDataUpdate != null)
                {
                    SessionXmlDataUpdate(true);
                }
            }
        }

        /// <summary>
        /// When false, VerficationFileNameValidationHandler reports a warning rather than an error.
        /// </summary>
        public bool VerificationTemplateValid
        {
            get { return Get<bool>("VerificationTemplateValid"); }
            set
            {
                Set(value, "VerificationTemplateValid");
            }
        }

        public string EmailAddress
        {
            get { return Get<string>("EmailAddress"); }
            set
            {
                Set(value, "EmailAddress");

                if (SessionXmlDataUpdate != null)
                {
                    SessionXmlDataUpdate(true);
                }
            }
        }

        /// <summary>
        /// Name kept for Template mode. FileName shows it while WriteOption is Template.
        /// </summary>
        public string ExportTemplateFileName
        {
            get { return Get<string>("ExportTemplateFileName"); }
            set { Set(value, "ExportTemplateFileName"); }
        }

        /// <summary>
        /// Name kept for all other modes. FileName shows it whenever WriteOption is not Template.
        /// </summary>
        public string ExportFileName
        {
            get { return Get<string>("ExportFileName"); }
            set { Set(value, "ExportFileName"); }
        }

        public string FileName
        {
            get { return Get<string>("FileName"); }
            set
            {
                // Order matters here. The export path is updated first, and an exception from an
                // unparsable path is ignored so that the name is still stored. The value then goes
                // to FileNameSaveTo and to the store of the current mode, so a later switch of
                // WriteOption can bring it back.
                try
                {
                    SetExportPath(value);
                }
                catch (Exception)
                {
                    //swallow exceptions
                }
                Set(value, "FileName");
                FileNameSaveTo = value;

                if (WriteOption == SaveOptions.Template)
                {
                    ExportTemplateFileName = value;
                }
                else
                {
                    ExportFileName = value;
                }

                if (SessionXmlDataUpdate != null)
                {
                    SessionXmlDataUpdate(true);
                }

                // IsAppendAvailable reads the extension of FileNameSaveTo, which was assigned
                // above.
                OnPropertyChanged("IsAppendAvailable");
            }
        }

        /// <summary>
        /// Mirrors FileName and is set by its setter. IsAppendAvailable takes the extension from
        /// here.
        /// </summary>
        public string FileNameSaveTo
        {
            get { return Get<string>("FileNameSaveTo"); }
            set { Set(value, "FileNameSaveTo"); }
        }

        public string VerificationFileName
        {
            get { return Get<string>("VerificationFileName"); }
            set
            {
                try
                {
                    // Uses the same SetExportPath as FileName, so picking a template also moves
                    // the starting folder of the main save dialog.
                    SetExportPath(value);
                }
                catch (Exception)
                {
                    //swallow exceptions
                }
                Set(value, "VerificationFileName");

                if (SessionXmlDataUpdate != null)
                {
                    SessionXmlDataUpdate(true);
                }
            }
        }

        /// <summary>
        /// Where the verification output is written. This is either the template path itself or a
        /// separate .xlsx chosen in GetVerificationTargetPath.
        /// </summary>
        public string VerificationSaveFileName
        {
            get { return Get<string>("VerificationSaveFileName"); }
            set
            {
                Set(value, "VerificationSaveFileName");
            }
        }

        /// <summary>
        /// Folder of the last chosen template. Both verification dialogs start there if it still
        /// exists.
        /// </summary>
        public string VerificationFilePath
        {
            get { return Get<string>("VerificationFilePath"); }
            set
            {
                Set(value, "VerificationFilePath");
            }
        }

        public SaveOptions WriteOption
        {
            get { return Get<SaveOptions>("WriteOption"); }
            set
            {
                // Previous mode, captured before Set so that the branch below can tell a switch
                // away from Template.
                var test = WriteOption;

                // Switching to Template shows the stored template name. Switching from Template to
                // any other mode restores the stored export name. A switch between two
                // non-template modes keeps FileName. WriteOption is already updated at this point,
                // so the FileName setter files the value under the new mode.
                if (Set(value, "WriteOption"))
                {
                    //set only if its changed
                    if (value == SaveOptions.Template)
                    {
                        FileName = ExportTemplateFileName;
                    }
                    else if (test == SaveOptions.Template)
                    {
                        FileName = ExportFileName;
                    }

                    if (SessionXmlDataUpdate != null)
                    {
                        SessionXmlDataUpdate(true);
                    }

                    // Both of these derive from WriteOption, so their change notifications are
                    // raised here.
                    OnPropertyChanged("SelectFileText");
                    OnPropertyChanged("IsPlaceHolderButtonVisible");
                }
            }
        }

        public bool VerificationGroupBoxEnabled
        {
            get
            {
                // Requires Session to be set; there is no null check.
                return Session.Verification;
            }
        }

        public bool IsAppendAvailable
        {
            get
            {
                // Append is offered only for .xml and .txt targets. CompareTo is case-sensitive,
                // so ".XML" does not count. For any other extension the getter has a side effect:
                // a WriteOption of None is changed to Overwrite.
                var isAppendAvailable = false;
                var fileExtension = Path.GetExtension(FileNameSaveTo);
                if (!string.IsNullOrEmpty(fileExtension) &&
                    (fileExtension.CompareTo(".xml") == 0 || fileExtension.CompareTo(".txt") == 0))
                {
                    isAppendAvailable = true;
                }
                else
                {
                    if (WriteOption == SaveOptions.None)
                    {
                        //set only if its changed
                        WriteOption = SaveOptions.Overwrite;
                        OnPropertyChanged("WriteOption");
                    }
                }

                return isAppendAvailable;
            }
        }

        public string SelectFileText
        {
            get
            {
                // Label for the file picker. It follows WriteOption, whose setter raises the
                // change notification.
                return WriteOption != SaveOptions.Template
                    ? SessionModule.Resources.SessionModule.ReportRootNodeGrpSaveToText
                    : SessionModule.Resources.SessionModule.ReportRootNodeGrpSelectTemplateText;
            }
        }

        public bool IsPlaceHolderButtonVisible
        {
            get { return WriteOption != SaveOptions.Template; }
        }

        /// <summary>
        /// The command parameter is the placeholder name, which AppendToFilename wraps in braces.
        /// </summary>
        public RelayCommand AppendFileNameCmd { get; private set; }
        public RelayCommand BrowseFileCmd { get; private set; }
        public RelayCommand BrowseVerificationFileCmd { get; private set; }

        /// <summary>
        /// Optional callback that is checked for null at every use. It is called with true after
        /// changes that affect the saved session data, and it is also passed to every
        /// ReportSectionSelectionViewModel created here.
        /// </summary>
        public Action<bool> SessionXmlDataUpdate { get; set; }

        /// <summary>
        /// Caret position in the file-name text box. AppendToFilename reads it and advances it.
        /// </summary>
        public int FileNameCursorPosition
        {
            get { return Get<int>("FileNameCursorPosition"); }
            set { Set(value, "FileNameCursorPosition"); }
        }

        /// <summary>
        /// Length of the selected text in the file-name box. AppendToFilename deletes that text
        /// first and then resets this to 0.
        /// </summary>
        public int FileNameSelectionLength
        {
            get { return Get<int>("FileNameSelectionLength"); }
            set { Set(value, "FileNameSelectionLength"); }
        }
        #endregion

        /// <summary>
        /// Handlers are registered before any validating setter runs. VerificationTemplateValid is
        /// set to true right after its handler exists, so the view starts without a warning.
        /// SessionXmlDataUpdate is still null here, so the setter calls made during construction
        /// fire no callback. The settings subscription lasts until DisposeSummary.
        /// </summary>
        public SummaryRootViewModel(ISessionFacade sessionFacade, Session session, Guid viewId, Action<string> validateExcelVerifyFile, IAuthorization authorization)
            : base(viewId)
        {
            Session = session;
            _validateExcelVerificationFile = validateExcelVerifyFile;
            _authorization = authorization;

            _validationHandlerEngine = new ValidationHandlerEngine<ValidationError>(this);
            _validationHandlerEngine.ViewModelPropertyValidated += OnPropertyValidated;

            _validationHandlerEngine.AddValidationHandler(nameof(VerificationTemplateValid),
                VerficationFileNameValidationHandler);
            VerificationTemplateValid = true;
            _validationHandlerEngine.AddValidationHandler(nameof(EmailAddress), EmailValidationHandler);
            _validationHandlerEngine.AddValidationHandler(nameof(FileName), FileNameValidationHandler);
            ApplicationSettingsSingleton.Instance.SettingsChangedEvent += Instance_SettingsChangedEvent;

            // Set before SetDefaultFileName, which reads WriteOption to choose the default
            // FileName.
            WriteOption = SaveOptions.Xlsx;
            AppendFileNameCmd = new RelayCommand((param) => AppendToFilename((string)param));
            BrowseFileCmd = new RelayCommand((_) => GetTargetPath());
            BrowseVerificationFileCmd = new RelayCommand((_) => GetVerificationTargetPath());
            SetDefaultFileName();
        }

        /// <summary>
        /// Decides only the drop feedback. Dropping onto the centre of an item is never offered,
        /// and the root Report node itself cannot be dragged. Any other move needs both items to be
        /// section items and CanMove to agree.
        /// </summary>
        public override void DragOver(IDropInfo dropInfo)
        {
            var source = dropInfo.Data as ReportSectionSelectionViewModel;
            var target = dropInfo.TargetItem as ReportSectionSelectionViewModel;
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
            {
                dropInfo.Effects = DragDropEffects.None;
            }
            else if (dropInfo.Data != ReportSections.FirstOrDefault() && source != null && target != null && CanMove(source, target, dropInfo.InsertPosition))
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        public override void Drop(IDropInfo dropInfo)
        {
            var source = dropInfo.Data as ReportSectionSelectionViewModel;
            var target = dropInfo.TargetItem as ReportSectionSelectionViewModel;
            // Nothing moves when either item is not a section item, when the target is the root,
            // when the source is a result item (all of these carry CustomFormula), or when an item
            // is dropped on itself. The callback at the end still runs in those cases.
            if ((target == null) || (source == null) || (target == (ReportSections.FirstOrDefault())) || (source.ExportType == ExportReportType.CustomFormula) || (source == target))
            {
                //do no drop if you try to move it to the root otherwise the normal sorting option
            }
            else
            {
                // Edits go to child, which replaces Children at the end. Positions are read from
                // Children itself.
                var child = ReportSections.FirstOrDefault().Children.ToObservable();
                int sourceIndex = 0;
                int targetIndex = 0;

                //try to move result side routes at the end of custom formula to the normal position
                if (ReportSections.FirstOrDefault().Children.Last().ExportType == ExportReportType.Result)
                {
                    // Reached only when Result is the last section. A drop after the last item of
                    // the flattened Result tree places the source right after the whole Result
                    // section. Inserting before removing matters here: Remove drops the first
                    // occurrence, which is the old one because the source sits above the new slot.
                    ReportSectionSelectionViewModel parentSection = ReportSections[0].Children.SingleOrDefault(x => x.ExportType == ExportReportType.Result);
                    IList<ReportSectionSelectionViewModel> treeNodes = Flatten(parentSection.Children);

                    var isMove = treeNodes.SingleOrDefault(x => x.Id == target.Id);
                    if ((isMove != null) && (isMove.Id == treeNodes.Last().Id) &&
                        (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem)))
                    {
                        child.Insert(ReportSections.FirstOrDefault().Children.IndexOf(parentSection)+1, source);
                        child.Remove(source);
                    }
                    
                }
                //person is trying to move an entity that is no protocoll or result
                if (target.ExportType != ExportReportType.CustomFormula)
                {
                    // CreateReportSections builds one section per ExportType, so this loop finds
                    // the top-level indices of the source section and the target section.
                    for(int i =0; i < ReportSections[0].Children.Count; i++)
                    {
                        if (ReportSections[0].Children[i].ExportType == source.ExportType)
                        {
                            sourceIndex = i;
                        }

                        if (ReportSections[0].Children[i].ExportType == target.ExportType)
                        {
                            targetIndex = i;
                        }
                    }
                    //There should not be a possibility that the two indices are identical cause in this case they would have the same export type

                    //when source index < target index the ony place birdirectional, if a target index < source index you can only insert a childitem before an entity
                    if (sourceIndex < targetIndex)
                    {
                        //if you drag down, the cursor must have an entity->insert on the TargetitemCenter
                        if (!dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) && dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
                        {
                            // Moving down: the source is inserted before the old copy is removed,
                            // so the target index still counts the source above it, and Remove
                            // takes the earlier, old occurrence. Example: for [A,B,C], moving A
                            // before C inserts at 2, giving [A,B,A,C], and the removal gives
                            // [B,A,C].
                            child.Insert(ReportSections.FirstOrDefault().Children.IndexOf(target), source);
                            child.Remove(source);
                        }
                        //if you drag up you can insert a child in the following the entity -> insert on the UpperHalf
                        else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) && dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
                        {
                            // With Before and After both set, the drop lands in the lower half and
                            // the source goes after the target. Example: for [A,B,C], moving A
                            // after B inserts at 2, and removing the first A gives [B,A,C].
                            child.Insert((ReportSections.FirstOrDefault().Children.IndexOf(target))+1, source);
                            child.Remove(source);
                        }
                    }
                    else
                    {
                        //if you drag down, the cursor must have an entity->insert before the entity on the TargetitemCenter
                        if (!dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) && dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
                        {
                            // Moving up: the source sits below the target, so removing it first
                            // leaves the target index unchanged. Example: for [A,B,C], moving C
                            // before A removes C to give [A,B], then inserting at 0 gives [C,A,B].
                            child.Remove(source);
                            child.Insert(ReportSections.FirstOrDefault().Children.IndexOf(target), source);
                        }
                        else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) && dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
                        {
                            child.Remove(source);
                            // Example: for [A,B,C], moving C after A removes C to give [A,B], then
                            // inserting at 1 gives [A,C,B].
                            child.Insert((ReportSections.FirstOrDefault().Children.IndexOf(target)) + 1, source);
                        }
                    }

                }
                
                // Written back even when no branch above moved anything.
                ReportSections.FirstOrDefault().Children = child;
            }
            if (SessionXmlDataUpdate != null)
            {
                SessionXmlDataUpdate(true);
            }
        }

        public void DisposeSummary()
        {
            // The settings singleton outlives this view model and keeps it reachable through the
            // event until it is unsubscribed here.
            ApplicationSettingsSingleton.Instance.SettingsChangedEvent -= Instance_SettingsChangedEvent;
            _validationHandlerEngine.ViewModelPropertyValidated -= OnPropertyValidated;
            Dispose(true);
        }

        /// <summary>
        /// Binding asks for "HasErrors" to get every error. Any other name gets that property's
        /// errors only.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == HasErrorsPropertyName)
            {
                return _validationHandlerEngine.GetValidationErrors();
            }
            return _validationHandlerEngine.GetValidationErrors(propertyName);
        }

        #region event_tree
        /// <summary>
        /// Only protocol steps that can have results, and result steps, become report items. A
        /// protocol step without a parent is inserted at the position that ParentIndex computes
        /// from the session tree. A protocol step with a parent also passes that position, but
        /// AddExportResultItem uses it only when the parent is a Root or ExecutionStep; otherwise
        /// it nests the item under the parent's item.
        /// </summary>
        public void OnNodeAdded(object sender, TreeNodeEventArgs e)
        {
            //add only the ProtocolSteps to the report
            if (e.Node is IProtocolStepResultViewModel)
            {
                var node = e.Node as IProtocolStepResultViewModel;
                if (node != null)
                {
                    var protStep = node.GetModel<Platform.Domain.ProtocolStep>();
                    //step can have no result add it only to the subtitution list
                    if (protStep == null || !protStep.CanHaveResults())
                    {
                        return;
                    }
                    else
                    {
                        //Add the step to the combo box-only if the step does not have a parent
                        if (protStep.Parent == null && e.Node != null)
                        {
                            AddExportResultItem(protStep, null, ParentIndex(e.Node));
                        }
                        else if (protStep.Parent == null)
                        {
                            AddExportResultItem(protStep);
                        }
                        else
                        {
                            AddExportResultItem(protStep, protStep.Parent, ParentIndex(e.Node));
                        }
                    }
                }
            }
            else if (e.Node is IResultStepViewModel)
            {
                var node = e.Node as IResultStepViewModel;
                if (node != null)
                {
                    // Result steps go under the item of their parent step, or to the top of the
                    // Result section when they have no parent. If the parent item is missing,
                    // AddExportResultItem returns false and nothing is added.
                    var resultStep = node.GetModel<Platform.Domain.ResultStep>();

                    if (resultStep == null)
                    {
                        return;
                    }
                    else
                    {
                        if (resultStep.Parent != null)
                        {
                            AddExportResultItem(resultStep, resultStep.Parent);
                        }
                        else
                        {
                            AddExportResultItem(resultStep, resultStep.Parent);
                        }
                    }
                }
            }

        }

        public void OnNodeRemoved(object sender, TreeNodeEventArgs e)
        {
            // Only direct children of the Result section are matched here. A protocol step is
            // removed only when exactly one of them has its Id.
            var removedList = new ObservableCollection<ReportSectionSelectionViewModel>(ReportResultSections.Children.Where(x => x.Id == e.Node.Id));
            //removing the child if this is only possible for the protocol step so search it 
            if (e.Node is IProtocolStepResultViewModel && removedList.Count == 1)
            {
                ReportResultSections.Children.Remove(removedList.FirstOrDefault());
                UpdateExportResultList();
            }
            
            else if(e.Node is IResultStepViewModel)
            {
                // Built with no Parent, so SearchParentStep matches this Id at each level and
                // removes the node it finds instead of nesting anything.
                ReportSectionSelectionViewModel source = new ReportSectionSelectionViewModel(SessionXmlDataUpdate)
                {Name = e.Node.Name, Id = e.Node.Id, IsChecked = true };
                //search the parent where the child were located and remove it
                SearchParentStep(source, ReportResultSections, UpdateMode.Remove);
            }

            // Republishes the Result section after either branch, even when nothing matched.
            UpdateExportResultList();
        }

        public void OnNodeRenamed(object sender, TreeNodeEventArgs e)
        {
            if (e.Node is IProtocolStepViewModel || e.Node is IResultStepViewModel)
            {
                if (ReportResultSections.Children != null && ReportResultSections.Children.Any())
                {
                    // Searches the whole Result subtree, so nested result items are renamed too.
                    // Steps that are not in the report are ignored.
                    var resultList = FindChildById(e.Node.Id, ReportResultSections);
                    if (resultList != null)
                    {
                        //change the name of the renamed view entity
                        resultList.Name = e.Node.Name;
                        UpdateExportResultList();
                    }
                }
            }
        }

        public void OnNodeMoved(object sender, TreeNodeEventArgs e)
        {
            if (e.Node is IProtocolStepViewModel)
            {
                // A move can change where every step sits, so the list is rebuilt from the root of
                // the session tree. AddExportResultItem replaces top-level items that have the
                // same Id.
                var mostParent = FindMostParent(e.Node);
                BuildNewList(mostParent);
            }
        }

        #endregion

        /// <summary>
        /// Reacts to changes in step settings. Protocol steps at the top of the Result section
        /// refresh their IsMultipoint flag. Result steps anywhere in the Result tree get their
        /// flags, parent link and ReportExportType recomputed. Does nothing before
        /// CreateReportSections has run.
        /// </summary>
        public void OnNodeChanged(object sender, TreeNodeEventArgs e)
        {
            if (ReportResultSections != null)
            {
                var model = e.Node as IProtocolStepViewModel;

                if (model != null)
                {
                    if (ReportResultSections.Children != null &&
                        ReportResultSections.Children.Any())
                    {
                        var resultView = ReportResultSections.Children.Where(x => x.Id == e.Node.Id).ToObservable().FirstOrDefault();
                        if (resultView != null)
                        {
                            var mStep = model.GetModel<Brimerel.MIP.Reader.Domain.MeasurementStep>();
                            if (mStep != null)
                            {
                                // The measurement counts as multipoint if it is multipoint or
                                // flagged as FluoroSpot-equivalent; a null flag counts as false.
                                // The list is republished only when the value changes.
                                bool value = mStep.IsMultipoint || (bool)(mStep.IsFluoroSpotEquivalentMeasurement == null ? false : mStep.IsFluoroSpotEquivalentMeasurement);
                                if (resultView.IsMultipoint != value)
                                {
                                    resultView.IsMultipoint = value;
                                    UpdateExportResultList();
                                }
                            }
                        }
                    }
                }
                else if (e.Node is IResultStepViewModel)
                {
                    //in another case update the export type
                    if (ReportResultSections.Children != null &&
                        ReportResultSections.Children.Any())
                    {
                        // Looks through every item under the Result section. SingleOrDefault
                        // throws if the Id occurs more than once there.
                        ReportSectionSelectionViewModel localItem = Flatten(ReportSections[0].Children.Where(x => x.ExportType == ExportReportType.Result).ToList()).SingleOrDefault(x => x.Id == e.Node.Id);
                        if (localItem != null)
                        {
                            var resultEntity = e.Node as IResultStepViewModel;
                            //is TimeScan 2X Result
                            if (resultEntity.ResultItem.ResultDataType.HasFlag(ResultDataType.IntegralStatistic))
                            {
                                // This flag is only ever set to true here, for results carrying
                                // IntegralStatistic.
                                localItem.IsNoTimesCalculation = true;
                            }

                            //update parent if it is a custom formula step or a basic calculation step
                            if (resultEntity.Step is CustomFormulaStep)
                            {
                                // Parent links are set before UpdateExportType, because its last
                                // rule can fall back to the parent's ReportExportType.
                                UpdateCustomFormulaParent((resultEntity.Step as CustomFormulaStep), localItem);
                            }

                            //update parent if it is a custom formula step or a basic calculation step
                            if (resultEntity.Step is BasicCalculationStep)
                            {
                                UpdateBasicCalculationParent((resultEntity.Step as BasicCalculationStep), localItem);
                            }

                            //update special values if no basic type exist
                            UpdateExportType(resultEntity, ref localItem);
                            
                            UpdateExportResultList();
                        }
                    }

                }
            }
        }

        #region create_new_reports

        /// <summary>
        /// Builds the report tree from scratch. It must run before any other tree method, since
        /// they all read ReportSections or ReportResultSections. Sections are created checked and
        /// in a fixed order, with AuditTrail and Signature added only when isDde is true. Each
        /// section gets the root as its Parent.
        /// </summary>
        public void CreateReportSections(bool isDde, List<Node<ProtocolStep>> protocolSteps)
        {
            var list = new List<ReportSectionSelectionViewModel>();

            //Result Section of the Export
            ReportResultSections = new ReportSectionSelectionViewModel(SessionXmlDataUpdate)
            {
                Name = Reader_Domain.ReportTreeViewResultsSectionNode,
                ExportType = ExportReportType.Result,
                Children = new ObservableCollection<ReportSectionSelectionViewModel>(),
                IsChecked = true
            };

            list.Add(ReportResultSections);
            list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewResultsSummarySectionNode, ExportType = ExportReportType.Summary, Id = Guid.NewGuid(), IsChecked = true });
            list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewGeneralSectionNode, ExportType = ExportReportType.General, Id = Guid.NewGuid(), IsChecked = true });
            list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewSessionSectionNode, ExportType = ExportReportType.Session, Id = Guid.NewGuid(), IsChecked = true });
            list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewIntrumentSectionNode, ExportType = ExportReportType.Instrument, Id = Guid.NewGuid(), IsChecked = true });
            list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewProtocolSectionNode, ExportType = ExportReportType.Protocol, Id = Guid.NewGuid(), IsChecked = true });
            list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewLogSectionNode, ExportType = ExportReportType.Log, Id = Guid.NewGuid(), IsChecked = true });
            list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewLayoutSectionNode, ExportType = ExportReportType.Layout, Id = Guid.NewGuid(), IsChecked = true });
            if (isDde)
            {
                // Should Delta DB is included in report, add audit trail and signature  
                list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewAuditSectionNode, ExportType = ExportReportType.AuditTrail, Id = Guid.NewGuid(), IsChecked = true });
                list.Add(new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewSignatureSectionNode, ExportType = ExportReportType.Signature, Id = Guid.NewGuid(), IsChecked = true });
            }

            var mainParent = new ReportSectionSelectionViewModel(SessionXmlDataUpdate) { Name = Reader_Domain.ReportTreeViewMainNodeCaption, ExportType = ExportReportType.Report, Children = list, Id = Guid.NewGuid(), IsChecked = true };

            foreach (var child in list)
            {
                child.Parent = mainParent;
            }

            mainParent.IsChecked = true;

            ReportSections = new ObservableCollection<ReportSectionSelectionViewModel> { mainParent };

            //create the retry list
            _retryImportList = new List<ResultStep>();

            //resultSteps
            if (Session != null && Session.Protocol.ProtocolSteps.Count > 0)
            {
                // Keeps only the leaf nodes of the flattened tree, in depth-first order, and then
                // the matching session steps that can have results. The report order therefore
                // follows the protocol tree rather than Session.Protocol.ProtocolSteps.
                var protocolStepsIds = Flatten(protocolSteps).Where(x => x.Childs.Count == 0).Select(x => x.Id).ToList();
                var protocolStepList = new List<ProtocolStep>();
                foreach (var stepId in protocolStepsIds)
                {
                    foreach (var step in Session.Protocol.ProtocolSteps)
                    {
                        if (stepId == step.Id && ProtocolStepExtensionMethods.CanHaveResults(step))
                        {
                            protocolStepList.Add(step);
                            break;
                        }
                    }
                }

                //add all endNodes of step the session
                foreach (var s in protocolStepList)
                {
                    // no references are used, because this new ProtocolStep is for HasActivePlates property only
                    var r = new ProtocolStep {Name = s.Name, Type = s.Type, Id = s.Id};

                    // The copy carries only the parent's Id. AddExportResultItem also receives the
                    // real parent, whose Type decides the placement.
                    if (s.Parent != null)
                    {
                        r.Parent = new ProtocolStep { Id = s.Parent.Id };
                    }
                    AddExportResultItem(r, s.Parent);
                }

                //update the Result item
                if (Session != null && Session.Protocol.ResultSteps.Count > 0)
                {
                    // Processed in OrderNumber order. Steps whose parent is a result step are
                    // deferred without being tried. Steps whose parent item is not yet in the tree
                    // are deferred after a failed try.
                    foreach (var s in Session.Protocol.ResultSteps.OrderBy(x => x.OrderNumber))
                    {
                        // no references are used, because this new ResultStep is for HasActivePlates property only
                        var r = new ResultStep {Name = s.Name, Type = s.Type, Id = s.Id};
                        if (s.Parent != null)
                        {
                            r.Parent = new ResultStep { Id = s.Parent.Id };
                            if (s.Parent.IsResultStep() || !AddExportResultItem(r, s.Parent))
                            {
                                _retryImportList.Add(r);
                            }
                        }
                        else
                        {
                            AddExportResultItem(r, s.Parent);
                        }
                    }

                    // Each pass retries the pending steps and counts how many attach, so a step
                    // whose parent was itself pending can attach in a later pass. Example: C under
                    // B under A, with A placed and C tried first. Pass 1 attaches only B, pass 2
                    // attaches C, and the loop ends because the counts match. A pass that attaches
                    // nothing, or the 101st pass, shows a warning and stops.
                    var addedItems = new List<ResultStep>();
                    var counter = 0;
                    var delay = 100;
                    while (addedItems.Count != _retryImportList.Count)
                    {
                        counter = 0;
                        foreach (var rStep in _retryImportList)
                        {
                            if (addedItems.FirstOrDefault(x => x.Id == rStep.Id) == null)
                            {
                                if (AddExportResultItem(rStep, rStep.Parent))
                                {
                                    addedItems.Add(rStep);
                                    counter++;
                                }
                            }
                        }

                        if (counter == 0 || delay == 0)
                        {
                            DispatcherHelper.Execute(delegate
                            {
                                DXMessageBox.Show(SessionModule.Resources.SessionModule.ExportImportException, SessionModule.Resources.SessionModule.ExportImportExceptionTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                            });
                            break;
                        }
                        delay--;
                    }

                }
            }
        }


        /// <summary>
        /// Enables the view when the user may run existing protocol steps and, outside
        /// verification, the session is also unlocked. It then re-links custom-formula and
        /// basic-calculation items to the sections of their data sources.
        /// </summary>
        public void Update(Session session)
        {
            if (!session.Verification)
            {
                IsViewEnabled = _authorization.HasRightsForAny(Activity.ExecuteExistingProtocolStep) &&
                                !session.IsLocked;
            }
            else
            {
                IsViewEnabled = _authorization.HasRightsForAny(Activity.ExecuteExistingProtocolStep);
            }
            BuildNewList(session);
        }


        /// <summary>
        /// Set default filename and file path for Session SaveTo and Template path
        /// </summary>
        /// <param name="name"></param>
        public void SetDefaultFileName(string name = "")
        {
            // When no name is given, the literal placeholder {SessionName} is used, and
            // ExtractFileNamePlaceholders resolves it later. Example: the name Run1 gives
            // ExportFileName = Personal folder + "\Run1.xlsx". The template name is cleared on
            // every call.
            var sessionName = !string.IsNullOrEmpty(name) ? name : "{SessionName}";

            ExportTemplateFileName = string.Empty;
            ExportFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                          "\\" + sessionName + ".xlsx";
            // Assigning FileName runs its setter, which files the value under the current mode. In
            // Template mode with save unchecked, the export name is therefore also stored as the
            // template name.
            FileName = WriteOption == SaveOptions.Template && IsSaveToChecked ? ExportTemplateFileName : ExportFileName;
        }

        /// <summary>
        /// Restores a saved top-level order, where Item1 is the section type and Item2 its checked
        /// state. Sections missing from the list are dropped, except AuditTrail and Signature,
        /// which are appended if the tree has them. A null or empty list changes nothing.
        /// </summary>
        public void ReOrderReportSectionSelectionList(List<Tuple<ExportReportType, bool, bool, bool, bool, StepType>> reportResultSections)
        {
            if (reportResultSections != null && reportResultSections.Count > 0)
            {
                var newReportResultSections = new ObservableCollection<ReportSectionSelectionViewModel>();
                foreach (var selection in reportResultSections)
                {
                    //always do not hanlde CustomFormulaItem cause it is not a real item
                    if (selection.Item1 != ExportReportType.CustomFormula)
                    {
                        var source = ReportSections.First().Children.Where(x => x.ExportType == selection.Item1).FirstOrDefault();
                        if (source != null)
                        {
                            source.IsChecked = selection.Item2;
                            newReportResultSections.Add(source);
                        }
                    }
                }
                if (!newReportResultSections.Any(x => x.ExportType == ExportReportType.AuditTrail))
                {
                    var source = ReportSections.First().Children.FirstOrDefault(x => x.ExportType == ExportReportType.AuditTrail);
                    if (source != null)
                    {
                        newReportResultSections.Add(source);
                    }
                }
                if (!newReportResultSections.Any(x => x.ExportType == ExportReportType.Signature))
                {
                    var source = ReportSections.First().Children.FirstOrDefault(x => x.ExportType == ExportReportType.Signature);
                    if (source != null)
                    {                        
                        newReportResultSections.Add(source);
                    }
                }

                ReportSections.First().Children = newReportResultSections;
            }
        }

        /// <summary>
        /// Applies saved per-item settings to Result items by position, since CustomFormula tuples
        /// carry no Id: the nth used tuple goes to the nth item of the flattened Result tree. Item2
        /// to Item5 set IsChecked, IsListExport, IsWithTimesExport and IsRowExport. This needs a
        /// Result section, because First throws otherwise.
        /// </summary>
        public void InitializeReportSectionSelectionListResultSelections(List<Tuple<ExportReportType, bool, bool, bool, bool, StepType>> reportResultSections)
        {
            var allResultsSelected = Flatten(ReportSections.First().Children.Where(x => x.ExportType == ExportReportType.Result).First().Children);
            var allResultInitial = ReportSections.First().Children.Where(x => x.ExportType == ExportReportType.Result);

            if (reportResultSections != null && reportResultSections.Count > 0)
            {
                var newReportResultSections = new ObservableCollection<ReportSectionSelectionViewModel>();

                var customFormulaList =
                    reportResultSections.Where(x => x.Item1 == ExportReportType.CustomFormula).ToList();
                var nCustFormulaCounter = 0;
                foreach (var selection in reportResultSections)
                {
                    // Equal counts use every CustomFormula tuple. With more tuples than items,
                    // tuples whose StepType is Calculation are skipped. With fewer tuples, nothing
                    // is applied. Example: items [X,Y,Z] and tuples [t1, t2 (Calculation), t3, t4]
                    // give t1→X, t3→Y and t4→Z.
                    if ((selection.Item1 == ExportReportType.CustomFormula && (allResultsSelected.Count == customFormulaList.Count)) ||
                       (selection.Item1 == ExportReportType.CustomFormula && (allResultsSelected.Count < customFormulaList.Count) && selection.Item6 != StepType.Calculation))
                    {
                        if (allResultsSelected.Count > nCustFormulaCounter)
                        {
                            var source =
                                FindChildById(allResultsSelected[nCustFormulaCounter].Id,
                                    allResultInitial.FirstOrDefault());
                            if (source != null)
                            {
                                source.IsChecked = selection.Item2;
                                source.IsListExport = selection.Item3;
                                source.IsWithTimesExport = selection.Item4;
                                source.IsRowExport = selection.Item5;
                                newReportResultSections.Add(source);
                            }
                        }
                        nCustFormulaCounter++;
                    }


                }
            }
        }

        /// <summary>
        /// Resolves {name} placeholders one at a time, left to right and case-insensitively, and
        /// replaces each resolved token everywhere it occurs. Returns false as soon as a
        /// placeholder is unknown or resolves to an empty value, leaving newFileName unchanged.
        /// Example: "{SessionName}_{Hour}" for session Run1 started at 9:05 gives "Run1_9".
        /// </summary>
        public bool ExtractFileNamePlaceholders(Session _session, string origFileName, ref string newFileName)
        {
           
            var fileName = origFileName;
            var pText = string.Empty;
            do
            {
                // An opening brace with no closing brace after it ends the loop and keeps the text
                // as it is.
                var iStart = fileName.IndexOf("{");
                var iEnd = fileName.IndexOf("}", iStart + 1);
                var value = string.Empty;

                if (iStart >= 0 && iEnd > iStart)
                {
                    pText = fileName.Substring(iStart + 1, iEnd - iStart - 1);

                    // Times come from the session start, converted to local time, or from the
                    // current time when the session has no start time.
                    var executionTime = _session.ExecutionStart.HasValue
                        ? _session.ExecutionStart.Value.ToLocalTime()
                        : DateTime.Now;

                    switch (pText.ToLower())
                    {
                        case "timestamp":
                            // Uses the culture's general date/time format, with each run of
                            // characters not allowed in file names replaced by "_".
                            value =
                                string.Join("_", executionTime.ToString("G").Split(Path.GetInvalidFileNameChars()));
                            break;
                        case "year":
                            value = executionTime.Year.ToString();
                            break;
                        case "month":
                            value = executionTime.Month.ToString();
                            break;
                        case "day":
                            value = executionTime.Day.ToString();
                            break;
                        case "hour":
                            value = executionTime.Hour.ToString();
                            break;
                        case "minute":
                            value = executionTime.Minute.ToString();
                            break;
                        case "second":
                            value = executionTime.Second.ToString();
                            break;
                        case "platename":
                            // Uses the plate with the lowest PlateNumber. First throws if the
                            // layout has no plates; when called from IsFileNameValid, its catch
                            // turns this into an invalid name.
                            value = _session.PlateLayout.Plates.OrderBy(x => x.PlateNumber).First().Name;
                            break;
                        case "sessionname":
                            value = _session.NameWithoutExtension;
                            break;
                        case "username":
                            var i = _session.User.Name.LastIndexOf("\\");
                            if (i > 0)
                            {
                                value = _session.User.Name.Substring(i + 1);
                            }
                            else
                            {
                                value = _session.User.Name;
                            }
                            break;
                    }

                    if (!string.IsNullOrEmpty(value))
                    {
                        fileName = fileName.Replace("{" + pText + "}", value);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    value = string.Empty;
                    break;
                }
            } while (!string.IsNullOrEmpty(pText));

            newFileName = fileName;
            return true;
        }
        #endregion

        /// <summary>
        /// A name without an extension counts as a folder, so the full path becomes the export
        /// path; otherwise the file's folder does. FileInfo throws for malformed paths, and both
        /// callers swallow that. Returns false only for an empty value.
        /// </summary>
        private static bool SetExportPath(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            FileInfo fi = new FileInfo(value);
            if (fi.Directory != null)
            {
                _exportPath = string.IsNullOrEmpty(fi.Extension) ? fi.FullName : fi.Directory.FullName;
            }

            return true;
        }

        /// <summary>
        /// Depth-first search below newList, not including newList itself. Direct children are
        /// checked first, then each child's subtree in order. Returns null when nothing matches.
        /// </summary>
        private ReportSectionSelectionViewModel FindChildById(Guid id, ReportSectionSelectionViewModel newList)
        {
            var i = 0;
            var item = newList.Children.FirstOrDefault(x => x.Id == id);
            while (item == null && newList.Children.Count > i)
            {
                item = FindChildById(id, newList.Children[i]);
                if (item != null)
                {
                    break;
                }

                i++;
            }

            return item;
        }


        /// <summary>
        /// Creates a report item for step and places it in the Result section. Every such item gets
        /// ExportType CustomFormula, which is how the drag rules tell items from sections. Returns
        /// false only when a nested item's parent cannot be found, in which case the item is left
        /// out.
        /// </summary>
        private bool AddExportResultItem(Platform.Domain.Step step, Platform.Domain.Step parentStep = null, int orderNumber = -1)
        {
            var isAdded = true;
            var directParent = parentStep;
            var newStep = new ReportSectionSelectionViewModel(SessionXmlDataUpdate)
            {
                Name = step.Name, ExportType = ExportReportType.CustomFormula, Type = step.Type, IsChecked = true, Id = step.Id
            };
            //only SignalFilterStep
            if (step.Type == StepType.SignalFilter)
            {
                // Signal filters default to a histogram with list export.
                newStep.ReportExportType = ReportSummaryType.Histogram;
                newStep.IsListExport = true;
            }

            //use the root nodes in parent folder(read and execute, as aspirateStep
            if (directParent != null && directParent.Type == StepType.Root)
            {
                if (step.Type == StepType.AspirateStep || step.Type == StepType.CytoMate
                    || step.Type == StepType.Dispense || step.Type == StepType.Incubation ||
                    step.Type == StepType.Loop
                    || step.Type == StepType.Measurement || step.Type == StepType.MultiLuminescenceMeasurement || step.Type == StepType.OnBoardDispense)
                {
                    // Steps of these types that sit directly under a Root parent start as
                    // Multipoint.
                    newStep.ReportExportType = ReportSummaryType.Multipoint;
                }
            }
            //set always during import Baic Calculation

            if (step.Type == StepType.Blank || step.Type == StepType.ConvertContent || step.Type == StepType.CustomFormula
                || step.Type == StepType.BasicCalculation)
            {
                newStep.ReportExportType = ReportSummaryType.Spectral;
            }

            // Order matters: this check follows the Spectral assignment above, so a calculation
            // step under a Root parent ends up Kinetic with times.
            if (directParent != null && directParent.Type == StepType.Root && newStep.ReportExportType == ReportSummaryType.Spectral)
            {
                newStep.IsWithTimesExport = true;
                newStep.ReportExportType = ReportSummaryType.Kinetic;               
            }

            //set the parent explicetly for the General node
            if (parentStep == null ||
                (parentStep != null && (parentStep.Type == StepType.Root || parentStep.Type == StepType.ExecutionStep ||
                                        directParent.Type == StepType.Result)))
            {
                // Top-level placement covers steps with no parent or with a Root, ExecutionStep or
                // Result parent. Here the item's Parent takes its Id and Name from step.Parent,
                // not from parentStep.
                if (directParent != null)
                {
                    newStep.Parent = new ReportSectionSelectionViewModel(SessionXmlDataUpdate)
                    {
                        Id = step.Parent.Id, Name = step.Parent.Name, IsChecked = true
                    };
                }

                //remove the element where element was not nested element
                if (ReportResultSections.Children.Count > 0)
                {
                    // An existing top-level item with the same Id is replaced, so re-adding a
                    // step, as BuildNewList does, does not duplicate it at this level. With two or
                    // more matches, nothing is removed.
                    var removedList =
                        new ObservableCollection<ReportSectionSelectionViewModel>(ReportResultSections.Children.Where(
                            x => x.Id == newStep.Id));
                    //removing the child if this is only possible for the protocol step so search it 
                    if (removedList.Count == 1)
                    {
                        ReportResultSections.Children.Remove(removedList.FirstOrDefault());
                    }
                }

                // An orderNumber of -1 means append. Any other value is an index into the Result
                // section's children.
                if (orderNumber != -1)
                {
                    ReportResultSections.Children.Insert(orderNumber, newStep);
                }
                else
                {
                    ReportResultSections.Children.Add(newStep);
                }
            }
            else
            {
                // Nested placement: only the parent's Id is set, and SearchParentStep uses it to
                // find the parent item anywhere below the Result section.
                newStep.Parent = new ReportSectionSelectionViewModel(SessionXmlDataUpdate)
                {Id = step.Parent.Id, IsChecked = true};
                isAdded = SearchParentStep(newStep, ReportResultSections, UpdateMode.Add);
            }

            // Runs even when the item was not added, and the export list is then not republished.
            UpdateParentView(step, newStep);
            if (isAdded)
            {
                UpdateExportResultList();
            }

            return isAdded;
        }

        /// <summary>
        /// Finds the parent item by Id anywhere under the Result section and copies its
        /// ReportExportType and IsMultipoint into newStep.Parent. For result steps it also copies
        /// them into newStep. An inherited Kinetic type also turns on export with times.
        /// </summary>
        private void UpdateParentView(Platform.Domain.Step step, ReportSectionSelectionViewModel newStep)
        {
            if (newStep.Parent != null)
            {
                ReportSectionSelectionViewModel item = Flatten(ReportSections[0].Children.Where(x => x.ExportType == ExportReportType.Result).ToList()).SingleOrDefault(x => x.Id == newStep.Parent.Id);

                if (item != null)
                {
                    //SignalFilter is not part of the ReportSectionSelectionViewModel.Parent, set the pre formated values
                    newStep.Parent.ReportExportType = item.ReportExportType;
                    newStep.Parent.IsMultipoint = item.IsMultipoint;
                }
            }

            //set special value for result
            if (step is ResultStep && newStep.Parent != null)
            {
                newStep.ReportExportType = newStep.Parent.ReportExportType;
                newStep.IsMultipoint = newStep.Parent.IsMultipoint;
                if (newStep.ReportExportType == ReportSummaryType.Kinetic)
                {
                    newStep.IsWithTimesExport = true;
                }
            }
        }

        /// <summary>
        /// Depth-first search starting at parent. With child.Parent set, it looks for the parent
        /// item by Id; in Add mode the matched node is taken out, given the child, and put back at
        /// its old index. With no child.Parent, it matches the child's own Id and removes that
        /// node. Returns true once a parent-Id match is found at any depth; a match on the child's
        /// own Id leaves the result false.
        /// </summary>
        private bool SearchParentStep(ReportSectionSelectionViewModel child, ReportSectionSelectionViewModel parent, UpdateMode mode = UpdateMode.None)
        {
            var isFound = false;
            var newList = new ObservableCollection<ReportSectionSelectionViewModel>();

            //search for the right child
            if (child.Parent != null)
            {
                newList = new ObservableCollection<ReportSectionSelectionViewModel>(parent.Children.Where(x => x.Id == child.Parent.Id));
                if (newList.Count == 0)
                {
                    isFound = false;
                }
                else
                {
                    isFound = true;
                }
            }
            else
            {
                //it is a node in the first level need to create a wave analysis in case of adding the element
                newList = new ObservableCollection<ReportSectionSelectionViewModel>(parent.Children.Where(x => x.Id == child.Id));
            }

            //iterate through the lists
            if (newList.Count == 0 && parent.Children.Count > 0)
            {
                foreach (var item in parent.Children)
                {
                    isFound = SearchParentStep(child, item, mode);
                    if (isFound)
                    {
                        break;
                    }
                }
            }
            else if (newList.Count == 1)
            {

                var pos = parent.Children.IndexOf(newList.FirstOrDefault());
                parent.Children.Remove(newList.FirstOrDefault());

                if (mode == UpdateMode.Add)
                {
                    newList.FirstOrDefault().Children.Add(child);
                    parent.Children.Insert(pos, newList.FirstOrDefault());
                }
            }

            return isFound;
        }

        /// <summary>
        /// Sums the node's index in each ancestor's Children, up to the level just below the root.
        /// Example: a node at index 2 under a step at index 1 of the root gives 2 + 1 = 3. Requires
        /// node.Parent to be set.
        /// </summary>
        private int ParentIndex(IBaseTreeViewModel node)
        {
            int index = 0;
            if (node.Parent.Parent != null)
            {
                index = node.Parent.Children.IndexOf(node);
                index += ParentIndex(node.Parent);
            }
            else
            {
                index = node.Parent.Children.IndexOf(node);
            }

            return index;
        }

        /// <summary>
        /// Follows Parent links to the top node and returns it as a ProtocolRootViewModel, or null
        /// when the top node is of another type.
        /// </summary>
        private ProtocolRootViewModel FindMostParent(IBaseTreeViewModel node)
        {
            var mostParent = new ProtocolRootViewModel(null, Guid.Empty);

            if (node.Parent != null)
            {
                mostParent = FindMostParent(node.Parent);
            }
            else
            {
                mostParent = node as ProtocolRootViewModel;
            }

            return mostParent;
        }

        #region buildNewList

        /// <summary>
        /// Requires mostParent to be non-null. Rebuilds from the root's protocol steps and from its
        /// model's result steps.
        /// </summary>
        private void BuildNewList(ProtocolRootViewModel mostParent)
        {
            BuildNewList(mostParent.ProtocolSteps, mostParent.Model.ResultSteps);
        }

        /// <summary>
        /// Adds no items. For result steps that are custom formulas or basic calculations and sit
        /// at the top of the Result section, it re-links Parent to the section of their data source
        /// and refreshes the inherited type.
        /// </summary>
        private void BuildNewList(Platform.Domain.Session session)
        {
            if (ReportResultSections.Children != null &&
                ReportResultSections.Children.Any())
            {
                foreach (var result in session.Protocol.ResultSteps)
                {
                    if (result is CustomFormulaStep)
                    {
                        var resultView = ReportResultSections.Children.Where(x => x.Id == result.Id).ToObservable().FirstOrDefault();
                        if (resultView != null)
                        {
                            UpdateCustomFormulaParent((result as CustomFormulaStep), resultView);
                        }
                    }

                    if (result is BasicCalculationStep)
                    {
                        var resultView = ReportResultSections.Children.Where(x => x.Id == result.Id).ToObservable().FirstOrDefault();
                        if (resultView != null)
                        {
                            UpdateBasicCalculationParent((result as BasicCalculationStep), resultView);
                        }
                    }
                    // Republished once for each result step.
                    UpdateExportResultList();
                }
            }
        }

        /// <summary>
        /// The first variable whose name appears in the formula text decides, by substring match,
        /// so a variable A also matches a formula that uses only AB. If that variable has no data
        /// source, the parent is left unchanged. The new Parent is the top-level Result item of the
        /// data source step, or null when there is none at that level.
        /// </summary>
        private void UpdateCustomFormulaParent(CustomFormulaStep cStep, ReportSectionSelectionViewModel item)
        {
            if (cStep != null)
            {
                foreach (var variable in cStep.Variables)
                {
                    //search the right formula Parameter
                    if (cStep.Formula != null && cStep.Formula.Contains(variable.Name))
                    {
                        if (variable.DataSourceStep == null)
                        {
                            break;
                        }

                        var source = ReportResultSections.Children.Where(x => x.Id == variable.DataSourceStep.Id).ToObservable().FirstOrDefault();

                        item.Parent = source;
                        UpdateParentView(cStep, item);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only DataSourceA is used, and a null source leaves the item alone. As with custom
        /// formulas, Parent becomes null when the source has no top-level item.
        /// </summary>
        private void UpdateBasicCalculationParent(BasicCalculationStep bStep,
            ReportSectionSelectionViewModel item)
        {
            if (bStep != null && bStep.DataSourceA != null)
            {
                var source = ReportResultSections.Children.Where(x => x.Id == bStep.DataSourceA.Id).ToObservable().FirstOrDefault();

                item.Parent = source;
                UpdateParentView(bStep, item);
            }
        }

        /// <summary>
        /// Re-adds every protocol step that can have results and every result step, in list order,
        /// through AddExportResultItem, whose placement rules decide where each one lands.
        /// </summary>
        private void BuildNewList(List<ProtocolStep> protocolSteps, List<ResultStep> resultSteps)
        {
            foreach (var step in protocolSteps)
            {
                if (ProtocolStepExtensionMethods.CanHaveResults(step))
                {
                    //add all endNodes of step the session
                    var r = new ProtocolStep {Name = step.Name, Id = step.Id, Type = step.Type};
                    if (step.Parent != null)
                    {
                        r.Parent = new ProtocolStep { Id = step.Parent.Id };
                    }

                    AddExportResultItem(r, step.Parent);
                }
            }

            //update the Result item
            foreach (var step in resultSteps)
            {
                var r = new ResultStep {Name = step.Name, Type = step.Type, Id = step.Id};
                if (step.Parent != null)
                {
                    r.Parent = new ResultStep { Id = step.Parent.Id };
                }

                AddExportResultItem(r, step.Parent);
            }
        }

        /// <summary>
        /// Builds a new collection with ReportResultSections at its current index and assigns it to
        /// the root's Children, so that property is set again after in-place changes below it.
        /// ReportResultSections must already be one of the children.
        /// </summary>
        private void UpdateExportResultList()
        {
            var source = ReportSections.FirstOrDefault();
            if (source != null)
            {
                ObservableCollection<ReportSectionSelectionViewModel> newList = source.Children.ToObservable();
                var idx = source.Children.IndexOf(ReportResultSections);
                newList.Remove(newList.Where(x => x.ExportType == ExportReportType.Result).ToObservable().FirstOrDefault());
                newList.Insert(idx, ReportResultSections);
                source.Children = newList;
            }
        }

        /// <summary>
        /// The first matching rule wins. Result, calculation and signal-filter result types become
        /// Histogram. For kinetic results, single-, multi- or no-wavelength data becomes
        /// Multipoint, spectral data becomes Kinetic, and anything else is left unchanged. For
        /// other results, the rules run in order: Spectral; then Multiwavelength for wavelength
        /// data with multipoint; then Singlewavelength for wavelength data without multipoint, or
        /// for time-resolved fluorescence reduced by MaximumSingleWaveLength; then Spectral for
        /// other time-resolved fluorescence; otherwise the parent's type, if there is a parent.
        /// </summary>
        private void UpdateExportType(IResultEntityViewModel resultEntity, ref ReportSectionSelectionViewModel item)
        {
            //in case of valid statistic has no values set the normal type
            if (item.Type == StepType.BasicCalculationResult || item.Type == StepType.CalculationStep || item.Type == StepType.SignalFilterResult)
            {
                item.ReportExportType = ReportSummaryType.Histogram;
            }
            else if (resultEntity.ResultItem.IsKinetic)
            {
                //result should be shown as table not possible to calculate statistic for kinetik
                if (resultEntity.ResultItem.IsSingleWavelength || resultEntity.ResultItem.IsMultiWavelength ||
                    resultEntity.ResultItem.WavelengthInfo.HasNoWavelengths)
                {
                    item.ReportExportType = ReportSummaryType.Multipoint;
                    return;
                }
                if (resultEntity.ResultItem.IsSpectral)
                {
                    item.ReportExportType = ReportSummaryType.Kinetic;
                    return;
                }
            }
            else
            {
                if (resultEntity.ResultItem.IsSpectral)
                {
                    item.ReportExportType = ReportSummaryType.Spectral;
                    return;
                }
                
                if (resultEntity.ResultItem.IsSingleWavelength || resultEntity.ResultItem.IsMultiWavelength ||
                    resultEntity.ResultItem.WavelengthInfo.HasNoWavelengths)
                {
                    if (resultEntity.ResultItem.IsMultipoint)
                    {
                        item.ReportExportType = ReportSummaryType.Multiwavelength;
                        return;
                    }
                }
                  
                if (((resultEntity.ResultItem.IsSingleWavelength ||
                      resultEntity.ResultItem.IsMultiWavelength ||
                      resultEntity.ResultItem.WavelengthInfo.HasNoWavelengths) &&
                     !resultEntity.ResultItem.IsMultipoint)
                    || (resultEntity.ResultItem.WavelengthInfo.WavelengthFormat ==
                        WavelengthFormat.TimeResolvedFluorescence
                        && resultEntity is SpectralReductionViewModel && ((SpectralReductionViewModel)resultEntity).SelectedCalculationType == CalculationType.MaximumSingleWaveLength))
                {
                    item.ReportExportType = ReportSummaryType.Singlewavelength;
                    return;
                }
                   
                if (resultEntity.ResultItem.WavelengthInfo.WavelengthFormat == WavelengthFormat.TimeResolvedFluorescence)
                {
                    item.ReportExportType = ReportSummaryType.Spectral;
                    return;
                }
                if (item.Parent != null)
                {
                    item.ReportExportType = item.Parent.ReportExportType;
                }
            }
        }

        /// <summary>
        /// Template mode opens an existing .xlsx or .xltx file. Other modes pick a save target
        /// without an overwrite prompt, starting in the shared export folder or in Personal. A
        /// cancelled dialog leaves FileName alone.
        /// </summary>
        private void GetTargetPath()
        {
            FileDialog fileDialog;
            if (WriteOption == SaveOptions.Template)
            {
                fileDialog = new OpenFileDialog
                {
                    Filter = "Excel Files (*.xlsx;*.xltx)|*.xlsx;*.xltx",
                    RestoreDirectory = true,
                    FileName = Path.GetFileName(FileName)
                };
            }
            else
            {
                var tmp = Path.GetExtension(FileName);

                fileDialog = new SaveFileDialog
                {
                    Filter = "Excel Workbook (*.xlsx)|*.xlsx|Portable Document Format (*.pdf)|*.pdf|XML Data (*.xml)|*.xml|Text files (*.txt)|*.txt",
                    InitialDirectory =
                        Directory.Exists(_exportPath)
                            ? _exportPath
                            : Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    RestoreDirectory = true,
                    OverwritePrompt = false,
                    FileName = Path.GetFileName(FileName)
                };

                // FilterIndex is 1-based and follows the order of the filter string. Other
                // extensions keep the dialog's default filter.
                switch (tmp)
                {
                    case ".xlsx":
                        {
                            fileDialog.FilterIndex = 1;
                        }

                        break;
                    case ".pdf":
                        {
                            fileDialog.FilterIndex = 2;
                        }
                        break;
                    case ".xml":
                        {
                            fileDialog.FilterIndex = 3;
                        }
                        break;
                    case ".txt":
                        {
                            fileDialog.FilterIndex = 4;
                        }
                        break;
                }
            }

            if (fileDialog.ShowDialog().Value)
            {
                FileName = FileNameSaveTo = fileDialog.FileName;
            }
        }

        /// <summary>
        /// After a template is chosen, output goes next to it when its folder is writable.
        /// Otherwise a second dialog asks where to save an .xlsx with the template's base name, and
        /// cancelling it keeps the previous VerificationSaveFileName. The template path is then
        /// passed to the validation callback, and its folder is remembered for the next dialog.
        /// </summary>
        private void GetVerificationTargetPath()
        {
            var fileDialog = new OpenFileDialog
            {
                Filter = "Excel Template (*.xltx)|*.xltx|Excel Workbook (*.xlsx)|*.xlsx",
                InitialDirectory = Directory.Exists(VerificationFilePath) ? VerificationFilePath : Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                RestoreDirectory = true,
                DefaultExt = ".xltx"
            };

            if (fileDialog.ShowDialog().Value)
            {
                VerificationFileName = fileDialog.FileName;
                if (HasAccess(Path.GetDirectoryName(fileDialog.FileName), FileSystemRights.Write))
                {
                    VerificationSaveFileName = VerificationFileName;
                }
                else
                {
                    var newFileName = Path.GetFileNameWithoutExtension(VerificationFileName) + ".xlsx";
                    var fileDialogSave = new SaveFileDialog
                    {
                        Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                        InitialDirectory = Directory.Exists(VerificationFilePath) ? VerificationFilePath : Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        RestoreDirectory = true,
                        OverwritePrompt = true,
                        DefaultExt = ".xlsx",
                        FileName = newFileName
                    };

                    if (fileDialogSave.ShowDialog().Value)
                    {
                        VerificationSaveFileName = fileDialogSave.FileName;
                    }
                }

                _validateExcelVerificationFile.Invoke(fileDialog.FileName);
                var templateFile = new FileInfo(fileDialog.FileName);
                VerificationFilePath = templateFile.Directory.ToString();
            }
        }

        /// <summary>
        /// Reads the folder's ACL, both explicit and inherited rules, with identities as SIDs; the
        /// cast in HasDirectoryAccess relies on that. GetAccessControl can throw for a missing or
        /// unreadable folder.
        /// </summary>
        private bool HasAccess(string directory, FileSystemRights right)
        {
            var dir = new DirectoryInfo(directory);
            var acl = dir.GetAccessControl();
            var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasDirectoryAccess(right, rules);
        }

        /// <summary>
        /// A rule counts only if it is for the current user's SID or for a group the user belongs
        /// to, and if it covers every bit of right. An explicit deny returns false at once, then an
        /// explicit allow wins, then an inherited allow wins unless there is an inherited deny.
        /// Example: an inherited Allow of Modify plus an inherited Deny of Write gives false. No
        /// matching rule gives false.
        /// </summary>
        private bool HasDirectoryAccess(FileSystemRights right, AuthorizationRuleCollection acl)
        {
            var allow = false;
            var inheritedAllow = false;
            var inheritedDeny = false;

            for (var i = 0; i < acl.Count; i++)
            {
                var currentRule = (FileSystemAccessRule)acl[i];

                if (WindowsIdentity.GetCurrent().User.Equals(currentRule.IdentityReference)
                    || new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole((SecurityIdentifier)currentRule.IdentityReference))
                {
                    if (currentRule.AccessControlType.Equals(AccessControlType.Deny))
                    {
                        if ((currentRule.FileSystemRights & right) == right)
                        {
                            if (currentRule.IsInherited)
                            {
                                inheritedDeny = true;
                            }
                            else
                            { // Non inherited "deny" takes overall precedence.
                                return false;
                            }
                        }
                    }
                    else if (currentRule.AccessControlType.Equals(AccessControlType.Allow))
                    {
                        if ((currentRule.FileSystemRights & right) == right)
                        {
                            if (currentRule.IsInherited)
                            {
                                inheritedAllow = true;
                            }
                            else
                            {
                                allow = true;
                            }
                        }
                    }
                }
            }

            if (allow)
            { // Non inherited "allow" takes precedence over inherited rules.
                return true;
            }
            return inheritedAllow && !inheritedDeny;
        }

        private void AppendToFilename(string type)
        {
            if (FileNameSelectionLength > 0)
            {
                // Typed-over text is deleted before the placeholder goes in, as a text box would
                // do.
                FileName = FileName.Remove(FileNameCursorPosition, FileNameSelectionLength);
                FileNameSelectionLength = 0;
            }
            // A caret at 0 or past the end means append. The placeholder goes before a .xlsx,
            // .pdf, .txt or .xml extension, or at the very end otherwise. Example: "run.xlsx" with
            // Hour gives "run{Hour}.xlsx".
            if (FileNameCursorPosition == 0 || FileNameCursorPosition > FileName.Length)
            {
                var extension = Path.GetExtension(FileName);

                if (extension.CompareTo(".xlsx") == 0 || extension.CompareTo(".pdf") == 0 ||
                    extension.CompareTo(".txt") == 0 || extension.CompareTo(".xml") == 0)
                {
                    FileName = FileName.Remove(FileName.IndexOf(extension));
                }
                else
                {
                    extension = string.Empty;
                }

                FileName += string.Format("{{{0}}}{1}", type, extension);
            }
            else
            {
                // Example: "run.xlsx" with the caret at 3 and Hour gives "run{Hour}.xlsx", and the
                // caret moves by 6, past the braces.
                FileName = FileName.Insert(FileNameCursorPosition, string.Format("{{{0}}}", type));
                FileNameCursorPosition += (type.Length + 2);
            }
        }

        /// <summary>
        /// Decides only for the top-level section whose ExportType matches the source. Returns
        /// false when the source is a result item, the target is the root, or the target is the
        /// same section. Drops that would leave the section where it already is are refused, for
        /// example with [A,B,C]: A before B, or C after B. A result item as target is allowed only
        /// when Result is the last section and the drop goes after its last item. A source type not
        /// found at the top level gives true.
        /// </summary>
        private bool CanMove(ReportSectionSelectionViewModel source, ReportSectionSelectionViewModel target, RelativeInsertPosition insertPosition)
        {   
            if (source.ExportType == ExportReportType.CustomFormula|| target.ExportType == ExportReportType.Report)
            {
                return false;
            }

            for (var i = 0; i < ReportSections[0].Children.Count; i++)
            {
                if (source.ExportType == ReportSections[0].Children[i].ExportType)
                {
                    if (source.ExportType == target.ExportType)
                    {
                        return false;
                    }

                    //check if you drag the first  entity in the first area and the dragged entity was the second of the three
                    if ((i == 0 && target.ExportType == ReportSections[0].Children[i + 1].ExportType &&
                        !insertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) &&
                         insertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
                        //check if you at the last endtity in the first area and the dragged entity was the one before the last
                        || (i == ReportSections[0].Children.Count - 1 &&
                            target.ExportType ==
                            ReportSections[0].Children[i - 1].ExportType &&
                            insertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) &&
                            insertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem)) ||
                         //checks if you are in at least the second but not the last entity in the first area and the dragged entity was the one after the current and you drag to the upper hal
                         //or were above your current selection and your cursor is between the lower half or betwen two entities
                         ((i != 0 && i != ReportSections[0].Children.Count - 1) &&
                          ((target.ExportType == ReportSections[0].Children[i - 1].ExportType &&
                           insertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) &&
                           insertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem)) ||
                          (target.ExportType == ReportSections[0].Children[i + 1].ExportType &&
                           !insertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) &&
                           insertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem)))))
                    {
                        return false;
                    }
                    //Delta DB Flag -> order sequence has to be : Reportsections, resultsmary part, custom formula part, audit trail, signature.
                    else if ((target.ExportType == ExportReportType.CustomFormula) //custom formular in front of entities of summary result parts and reportsections
                        && (ReportSections[0].Children.Last().ExportType != ExportReportType.Result))
                    {
                        return false;
                    }
                    else if (source.ExportType != ExportReportType.CustomFormula && target.ExportType == ExportReportType.CustomFormula 
                        && ReportSections[0].Children.Last().ExportType == ExportReportType.Result) //custom formula entity as last entity and sources are sumamries of result parts or reportsections
                    {
                        //if it is a result than it is a breaching rule, otherwise it is just a correction of the estimated behavior
                        IList<ReportSectionSelectionViewModel> treeNodes = Flatten(ReportSections[0].Children.Where(x => x.ExportType == ExportReportType.Result).ToList());
                        var isMove = treeNodes.SingleOrDefault(x => x.Id == target.Id);
                        if ((isMove != null) && (isMove.Id == treeNodes.Last().Id) && (insertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem)))
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }

            return true;
           
        }

        /// <summary>
        /// Depth-first, each parent before its children. Example: A with children B and C, where B
        /// has child D, gives A, B, D, C.
        /// </summary>
        private List<Node<ProtocolStep>> Flatten(List<Node<ProtocolStep>> e)
        {
            var newList = new List<Node<ProtocolStep>>();
            foreach (var item in e)
            {
                newList.Add(item);
                if (item.Childs.Count() > 0)
                {
                    var childs = Flatten(item.Childs);
                    newList.AddRange(childs.ToList());
                }
            }

            return newList;
        }

        /// <summary>
        /// Same order as the node version. InitializeReportSectionSelectionListResultSelections
        /// relies on this order to match tuples by position.
        /// </summary>
        private IList<ReportSectionSelectionViewModel> Flatten(IList<ReportSectionSelectionViewModel> e)
        {
            var newList = new List<ReportSectionSelectionViewModel>();
            foreach (var item in e)
            {
                newList.Add(item);
                if (item.Children.Count() > 0)
                {
                    var childs = Flatten(item.Children);
                    newList.AddRange(childs.ToList());
                }
            }

            return newList;
        }

        #endregion

        #region verification_validation
        /// <summary>
        /// Raises ErrorsChanged for the validated property, then PropertyChanged and ErrorsChanged
        /// for HasErrors, so bindings on the aggregate state refresh as well.
        /// </summary>
        private void OnPropertyValidated(object sender, PropertyValidationEvent e)
        {
            NotifyErrorsChanged(e.PropertyName);
            NotifyAllErrorsChanged();
        }

        private void NotifyErrorsChanged(string property)
        {
            //Notify specific property has changed
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(property));
            }
        }

        private void NotifyAllErrorsChanged()
        {
            //Notify anyone who is listening that validation rules have been re-evaluted
            //(Includes tabs that may have not been previously validated since the user 
            // has not selected them)
            OnPropertyChanged(() => HasErrors);
            NotifyErrorsChanged(HasErrorsPropertyName);
        }

        /// <summary>
        /// A missing or invalid template gives only a warning, with severity Warning rather than
        /// Error.
        /// </summary>
        private List<ValidationError> VerficationFileNameValidationHandler()
        {
            if (!VerificationTemplateValid)
            {
                return new List<ValidationError>() {new ValidationError() {Severity = Severity.Warning, Message = SessionModule.Resources.SessionModule.VerificationSelectValidTemplate } };
            }
            return new List<ValidationError>();
        }

        /// <summary>
        /// No error while email is unchecked. Otherwise the mail server and sender address must
        /// both be configured before the address itself is checked.
        /// </summary>
        private List<ValidationError> EmailValidationHandler()
        {
            string errorMsg = null;
            if (!IsEmailChecked || IsEmailValid(out errorMsg))
            {
                return new List<ValidationError>();
            }
            else
            {
                var protErr1 = new ValidationError()
                {
                    Severity = Severity.Error,
                    Message = errorMsg
                };

                return new List<ValidationError>() { protErr1 };
            }
        }

        private bool IsEmailValid(out string errorMessage)
        {
            var ret = false;
            if (!AreEmailApplicationSettingsSet())
            {
                errorMessage = SessionModule.Resources.SessionModule.ValidationEmailNoServerSettings;
            }
            else
            {
                ret = InputValidationUtils.IsValidEmail(EmailAddress, out errorMessage);
            }

            return  ret;
        }

        /// <summary>
        /// No error while saving is unchecked. Otherwise IsFileNameValid decides and supplies the
        /// message.
        /// </summary>
        private List<ValidationError> FileNameValidationHandler()
        {
            string errorMsg = null;
            if (!IsSaveToChecked || IsFileNameValid(out errorMsg))
            {
                return new List<ValidationError>();
            }
            else
            {
                var protErr1 = new ValidationError()
                {
                    Severity = Severity.Error,
                    Message = errorMsg
                };

                return new List<ValidationError>() { protErr1 };
            }
        }

        /// <summary>
        /// Checks run in order: non-empty, parsable by FileInfo, an existing ancestor folder with
        /// write access, and placeholders that resolve. Any exception along the way makes the name
        /// invalid.
        /// </summary>
        private bool IsFileNameValid(out string errorMessage)
        {
            var ret = false;
            if (string.IsNullOrEmpty(FileName))
            {
                errorMessage = SessionModule.Resources.SessionModule.FilenameEmpty;
            }
            else
            {
                try
                {
                    new FileInfo(FileName);
                    errorMessage = string.Empty;
                    ret = true;
                    //Validate the Path
                    string valiPath = Path.GetDirectoryName(FileName);

                    // GetDirectoryName yields null for a root path, and the name then passes
                    // without the write and placeholder checks.
                    if (valiPath != null)
                    {
                        // Walks up to the nearest existing ancestor, so a target in folders not
                        // yet created is judged by where those folders would be made. At the top,
                        // GetParent yields null and ToString throws, which the catch turns into an
                        // invalid name.
                        while (!Directory.Exists(valiPath))
                        {
                            try
                            {
                                valiPath = Directory.GetParent(valiPath).ToString();
                            }
                            catch (Exception)
                            {
                                errorMessage = SessionModule.Resources.SessionModule.FilenameInvalid;
                                ret = false;
                                return ret;
                            }
                        }

                        if (!HasAccess(valiPath, FileSystemRights.Write))
                        {
                            errorMessage = SessionModule.Resources.SessionModule.FilenameInvalid;
                            ret = false;
                            return ret;
                        }

                        // The result depends only on the placeholders from here on, so an unknown
                        // {token} fails an otherwise valid path.
                        ret = IsPlaceHolderValid(out errorMessage);
                    }
                }
                catch
                {
                    errorMessage = SessionModule.Resources.SessionModule.FilenameInvalid;
                    ret = false;
                    return ret;
                }
            }

            return ret;
        }

        private bool IsPlaceHolderValid(out string errorMessage)
        {
            var newFileName = string.Empty;
            var ret = ExtractFileNamePlaceholders(Session, FileName, ref newFileName);
            if (!ret)
            {
                errorMessage = SessionModule.Resources.SessionModule.PlaceholderInvalid;
                return ret;
            }
            errorMessage = string.Empty;

            return ret;
        }

        private bool AreEmailApplicationSettingsSet()
        {
            // Both the mail server and the sender address must be non-empty before an address is
            // worth checking.
            var emailServerSet = ApplicationSettingsSingleton.Instance.ApplicationSettings.EmailServer;
            var senderAddressSet = ApplicationSettingsSingleton.Instance.ApplicationSettings.EmailAddress;

            return !string.IsNullOrEmpty(emailServerSet) && !string.IsNullOrEmpty(senderAddressSet);
        }

        private void Instance_SettingsChangedEvent(object sender, EventArgs e)
        {
            // Email validity depends on the application settings, so any settings change re-runs
            // all handlers.
            _validationHandlerEngine.RunValidationHandlers();
        }
        #endregion
        #region not_used

        private List<ValidationError> ErrorValidationHandler()
        {
            return _validationHandlerEngine.GetValidationErrors().ToList();
        }

        #endregion
    }
}
