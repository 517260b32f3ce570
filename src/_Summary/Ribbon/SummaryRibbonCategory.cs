/*
 * Builds the report tools ribbon category: one page holding an export group and a print group.
 * Each button is a CommandModel whose execute action calls the caller's exportReport delegate with
 * its own ExportCommand, and whose can-execute check asks canExportSession. Only the Excel figures
 * button does more, asking the user to pick a template workbook before exporting. The returned
 * model is built fresh on each call.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule._Summary.Ribbon
{
	using SessionModule = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

	public static class SummaryRibbonCategory
	{
		#region Methods
		/// <summary>
		/// exportReport receives the command, then a string, two flags and a Guid, which every
		/// button here passes as empty, false, Guid.Empty and false, and last a file path that is
		/// null except for the Excel figures export.
		/// </summary>
		public static CategoryModel GetCategoryViewModel(
			Action<SummaryNodeType> newNode,
			Func<SummaryNodeType, bool> canBeCreated,
			Func<bool> canExportSession,
			Action<ExportCommand, string, bool, Guid, bool, string> exportReport)
		{
			var reportToolsCategoryModel = new CategoryModel
			{
				Name = SessionModule.RibbonCategoryReportToolsCaption,
				Style = "RibbonPageCategoryReportStyle"
			};

			var reportPageModel = new PageModel
			{
				Name = SessionModule.RibbonPageCategoryReportCaption
			};
			reportToolsCategoryModel.Pages.Add(reportPageModel);

			var exportPageGroupModel = new PageGroupModel
			{
				Name = SessionModule.RibbonPageGroupExportCaption
			};
			reportPageModel.Groups.Add(exportPageGroupModel);

			// The can-execute lambda ignores its parameter x, so all seven buttons are enabled or
			// disabled together by canExportSession.
			var exportToPdfCommandModel = new CommandModel(() => exportReport(ExportCommand.CommandExportPdf, string.Empty, false, Guid.Empty, false, null), x => canExportSession())
			{
				Style = "BarButtonItemToPdfStyle",
				Caption = SessionModule.BarButtonItemToPdfContent,
				Hint = SessionModule.BarButtonItemToPdfHint
			};

			var exportToExcelCommandModel = new CommandModel(() => exportReport(ExportCommand.CommandExportExcel, string.Empty, false, Guid.Empty, false, null), x => canExportSession())
			{
				Style = "BarButtonItemToExcelStyle",
				Caption = SessionModule.BarButtonItemToExcelContent,
				Hint = SessionModule.BarButtonItemToExcelHint
			};

			var exportToExcelFiguresCommandModel = new CommandModel(() =>
			{
				// The dialog accepts exactly one existing .xlsx or .xltx file; DefaultExt .xltx is
				// appended when the typed name has no extension.
				var openFileDialog = new OpenFileDialog
				{
					Filter = "Excel Files (*.xlsx;*.xltx)|*.xlsx;*.xltx",
					DefaultExt = ".xltx",
					CheckFileExists = true,
					ValidateNames = true,
					Multiselect = false
				};

				var dialogResult = openFileDialog.ShowDialog();
				// ShowDialog returns bool?, so comparing with true treats both cancel (false) and
				// null as no export, and exportReport is then not called.
				if (dialogResult == true)
				{
					exportReport(ExportCommand.CommandExportExcelFigures, string.Empty, false, Guid.Empty, false, openFileDialog.FileName);
				}
			}, x => canExportSession())
			{
				Style = "BarButtonItemToExcelCellsStyle",
				Caption = SessionModule.BarButtonItemToAutoLoadingContent,
				Hint = SessionModule.BarButtonItemToAutoLoadingHint
			};

			var exportToXmlCommandModel = new CommandModel(() => exportReport(ExportCommand.CommandExportXml, string.Empty, false, Guid.Empty, false, null), x => canExportSession())
			{
				Style = "BarButtonItemToXmlStyle",
				Caption = SessionModule.BarButtonItemToXmlContent,
				Hint = SessionModule.BarButtonItemToXmlHint
			};

			var exportToTxtCommandModel = new CommandModel(() => exportReport(ExportCommand.CommandExport, string.Empty, false, Guid.Empty, false, null), x => canExportSession())
			{
				Style = "BarButtonItemToTxtStyle",
				Caption = SessionModule.BarButtonItemToTxtContent,
				Hint = SessionModule.BarButtonItemToTxtHint
			};

			// Buttons appear in the group in the order they are added: PDF, Excel, Excel figures,
			// XML, then plain text.
			exportPageGroupModel.Commands.Add(exportToPdfCommandModel);
			exportPageGroupModel.Commands.Add(exportToExcelCommandModel);
			exportPageGroupModel.Commands.Add(exportToExcelFiguresCommandModel);
			exportPageGroupModel.Commands.Add(exportToXmlCommandModel);
			exportPageGroupModel.Commands.Add(exportToTxtCommandModel);

			var printPageGroupModel = new PageGroupModel
			{
				Name = SessionModule.RibbonPageGroupPrintCaption
			};
			reportPageModel.Groups.Add(printPageGroupModel);

			// Preview and print go through the same exportReport delegate as the exports,
			// differing only in the ExportCommand passed.
			var previewReportPreviewModel = new CommandModel(() => exportReport(ExportCommand.CommandPreview, string.Empty, false, Guid.Empty, false, null), x => canExportSession())
			{
				Style = "BarButtonItemToPreviewStyle",
				Caption = SessionModule.RibbonPageGroupPreviewCaption,
				Hint = SessionModule.BarButtonItemPreviewHint
			};

			var printReportCommandModel = new CommandModel(() => exportReport(ExportCommand.CommandPrint, string.Empty, false, Guid.Empty, false, null), x => canExportSession())
			{
				Style = "BarButtonItemToPrintStyle",
				Caption = SessionModule.RibbonPageGroupPrintCaption,
				Hint = SessionModule.BarButtonItemPrintHint
			};

			printPageGroupModel.Commands.Add(previewReportPreviewModel);
			printPageGroupModel.Commands.Add(printReportCommandModel);

			return reportToolsCategoryModel;
		}
		#endregion
	}
}
