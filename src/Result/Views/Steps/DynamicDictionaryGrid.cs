/*
 * Shows a sequence of string-keyed dictionaries in a DevExpress grid, one row per dictionary and
 * one column per key of the first dictionary. Update is the one rebuild path: it formats values
 * into new dictionaries, replaces ItemsSource and regenerates columns. It runs on load, when the
 * source property changes, when an observable source raises CollectionChanged and, queued, when
 * settings change. The grid layout is kept in the view model's LayoutStream, rewritten after each
 * collection change and read back by RestoreLayout.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Grid;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.General;
using Brimerel.MIP.UI.SessionModule.Result.Helpers;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public class DynamicDictionaryGrid : GridControl
	{
		/// <summary>
		/// Keys equal to either of these names still get a column, but it is hidden, so their
		/// values stay in the row data without being displayed.
		/// </summary>
		public const string ForegroundColorIndexer = "#FOREGROUND#";
		public const string DisabledIndexer = "#DISABLED#";

		public static readonly DependencyProperty DictionarySourceProperty =
			DependencyProperty.Register("DictionarySource", typeof (IEnumerable<Dictionary<string, object>>),
				typeof (DynamicDictionaryGrid), new PropertyMetadata(null, DictionarySourceChangedCallback));

		public DynamicDictionaryGrid()
		{
			Unloaded += OnUnloaded;
		}

		public IEnumerable<Dictionary<string, object>> DictionarySource
		{
			get { return GetValue(DictionarySourceProperty) as IEnumerable<Dictionary<string, object>>; }
			set { SetValue(DictionarySourceProperty, value); }
		}

		public DoseResponseStepViewModel ViewModel { get; set; }

		public void RestoreLayout()
		{
			if (ViewModel == null) return;
			if (ViewModel.LayoutStream != null && ViewModel.LayoutStream.CanRead)
			{
				if (ViewModel.LayoutStream.Length <= 0) return;
				// Clearing the source and columns first starts from an empty grid; Update rebuilds
				// rows and columns for the current data before the saved layout is applied to them.
				ItemsSource = null;
				Columns.Clear();
				// Rewinding lets RestoreLayoutFromStream read from the start; a stream left at its
				// end after a save would give it nothing to read.
				ViewModel.LayoutStream.Position = 0;
				Update();
				RestoreLayoutFromStream(ViewModel.LayoutStream);
			}
		}

		public void Update()
		{
			var applicationSettings = ApplicationSettingsSingleton.Instance.ApplicationSettings;
			var fieldWidth = applicationSettings.CalculatedDataNumberFormat;
			// Enum.Parse throws if the stored setting text is neither a member name nor a number
			// of CalculatedDataNumberFormatType, which stops the rebuild here.
			var decimalPlaces = (CalculatedDataNumberFormatType) System.Enum.Parse(typeof (CalculatedDataNumberFormatType),
				applicationSettings.CalculatedDataNumberFormatType);

			var tempDictionary = new List<Dictionary<string, object>>();
			if (DictionarySource != null)
			{
				foreach (var dict in DictionarySource)
				{
					var tempInner = new Dictionary<string, object>();
					foreach (var innerDict in dict)
					{
						// Values are formatted into new dictionaries, so the source dictionaries
						// stay unchanged; Add cannot meet a duplicate key because each source row
						// is itself a Dictionary.
						tempInner.Add(innerDict.Key, UIResultFormatter.Format(innerDict.Value, fieldWidth, decimalPlaces, innerDict.Key));
					}
					tempDictionary.Add(tempInner);
				}
			}

			ItemsSource = tempDictionary;

			Columns.Clear();
			if (DictionarySource == null) return;
			// Columns come only from the first dictionary's keys, so a key that appears only in
			// later rows is not shown; a null or empty source leaves an empty item list and no
			// columns.
			var dictionary = DictionarySource.FirstOrDefault();
			if (dictionary == null) return;

			foreach (var key in dictionary.Keys)
			{
				var visible = (key != ForegroundColorIndexer) && (key != DisabledIndexer);

				// The bracketed FieldName binds through the dictionary indexer, e.g. key Conc
				// becomes [Conc], so each row shows its formatted value under that key.
				Columns.Add(new GridColumn {Header = key, FieldName = "[" + key + "]", Visible = visible});
			}
			RefreshData();
		}

		protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			base.OnLoaded(sender, routedEventArgs);

			ApplicationSettingsSingleton.Instance.SettingsChangedEvent += OnAppSettingsChanged;
			Unloaded -= OnUnloaded;
			Unloaded += OnUnloaded;
			var dictionarySource = DictionarySource as INotifyCollectionChanged;
			if (dictionarySource != null)
			{
				// Removing before adding keeps a single subscription even when the control is
				// loaded more than once.
				dictionarySource.CollectionChanged -= OnDictionarySourceChanged;
				dictionarySource.CollectionChanged += OnDictionarySourceChanged;
			}
			Update();
		}

		private static void DictionarySourceChangedCallback(DependencyObject sender,
			DependencyPropertyChangedEventArgs ea)
		{
			var dynamicDictionaryGrid = sender as DynamicDictionaryGrid;
			if (dynamicDictionaryGrid == null) return;

			// The handler moves from the old collection to the new one, so only the current source
			// triggers rebuilds.
			var oldDictionarySource = ea.OldValue as INotifyCollectionChanged;
			if (oldDictionarySource != null)
				oldDictionarySource.CollectionChanged -= dynamicDictionaryGrid.OnDictionarySourceChanged;
			var newDictionarySource = ea.NewValue as INotifyCollectionChanged;
			if (newDictionarySource != null)
				newDictionarySource.CollectionChanged += dynamicDictionaryGrid.OnDictionarySourceChanged;
			dynamicDictionaryGrid.Update();
		}

		private void OnDictionarySourceChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			Update();
			// After the rebuild the current layout replaces the stored one; rewinding and
			// truncating to zero length first leaves no bytes of a longer earlier layout behind.
			ViewModel.LayoutStream.Position = 0;
			ViewModel.LayoutStream.SetLength(0);
			SaveLayoutToStream(ViewModel.LayoutStream);
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// Unloaded is detached here and attached again in OnLoaded, so a control that is
			// loaded again still gets unload cleanup.
			Unloaded -= OnUnloaded;
			ApplicationSettingsSingleton.Instance.SettingsChangedEvent -= OnAppSettingsChanged;
			var oldDictionarySource = DictionarySource as INotifyCollectionChanged;
			if (oldDictionarySource != null) oldDictionarySource.CollectionChanged -= OnDictionarySourceChanged;
		}

		private void OnAppSettingsChanged(object sender, System.EventArgs e)
		{
			// Update is queued through DispatcherHelper.ExecuteWhenIdle rather than run inside the
			// settings event handler.
			DispatcherHelper.ExecuteWhenIdle(() =>
			{
				Update();
			});
		}

	}
}
