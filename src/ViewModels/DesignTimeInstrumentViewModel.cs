/*
 * Supplies fixed sample data for the designer: one instrument with a name, serial number and type,
 * held both as Instrument and as the only entry of Instruments, plus an icon path.
 */
using System;
using System.Collections.ObjectModel;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using System.Collections.Concurrent;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.Reader.Luminoskan.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public class DesignTimeInstrumentViewModel
    {
        public DesignTimeInstrumentViewModel()
        {
            Instrument = new Instrument { Name = "My design instrument", SerialNumber = "3001-3453" };
            Instrument.InstrumentType = new InstrumentType() { Name = "Mulskan GÖ", ProductId = 3001 };
            Instruments = new ObservableCollection<Instrument>();
            // The same object sits in the list and in Instrument, so a list bound to Instruments
            // shows the instance that Instrument exposes.
            Instruments.Add(Instrument);
            // Pack-style resource path into the common assembly's 64x64 icon folder.
            BigImageSource = "/App.WpfUI.Common;component/Resources/Icons/64x64/Instrument_VSF_64.png";
        }

        public Guid InstrumentId { get; set; }

        public Instrument Instrument { get; set; }

        public ObservableCollection<Instrument> Instruments { get; set; }

        public string BigImageSource { get; set; }
    }
}
