/*
 * View model for the alternative-register dialog, where the user picks between 2 and 8 enabled
 * count lines. The count line models of the selection are sent to the device model, which creates
 * a register or modifies the one held in counterModel. Add mode offers every enabled line. Edit
 * mode puts the register's current parts in use and the remaining enabled lines in the available
 * list. Each list entry pairs a line with its basic counter, and lines moved back are re-sorted by
 * line number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVRONO.Windows;
using PeopleCounterModel;
using UniversalModel;

namespace EVRONO
{
    public class AddAlternativeRegisterViewModel : AddAdvancedRegisterViewModel
    {
        /// <summary>
        /// The register being edited; it is read only by EditRegister and InitialiseLinesForEdit.
        /// </summary>
        private IndividualCounterModel counterModel;

        internal AddAlternativeRegisterViewModel(PeopleCounterAlgorithmLayer algIn, string description, bool edit, IndividualCounterModel counter)
            : base(algIn, description, edit)
        {
            counterModel = counter;
        }

        protected override string AddDialogTitle
        {
            get { return Resource.ADD_ALTERNATIVE_REGISTER; }
        }

        protected override string EditDialogTitle
        {
            get { return Resource.EDIT_ALTERNATIVE_REGISTER; }
        }

        /// <summary>
        /// With these bounds the add button needs two to eight lines in use, and once eight are in
        /// use no further line can be moved in.
        /// </summary>
        protected override int MinRequiredRegistersOrLines
        {
            get { return 2; }
        }

        protected override int MaxAllowedRegistersOrLines
        {
            get { return 8; }
        }

        internal override void MoveToAvailableLinesOrRegisters(object o)
        {
            string identity = (o as RegisterViewModel).Identity;
            base.MoveToAvailableLinesOrRegisters(o);

            List<RegisterViewModel> sortTemp = new List<RegisterViewModel>();

            foreach (var item in AvailableLinesOrRegisters)
            {
                sortTemp.Add(item);
            }

            // OrderBy is deferred, but it reads sortTemp, a separate copy, so clearing the
            // collection next does not empty the sequence that is then enumerated.
            var sortedList = sortTemp.OrderBy(l => l.Model.CountLineModel.Number);

            AvailableLinesOrRegisters.Clear();
            foreach (var item in sortedList)
            {
                if (item.Identity == identity)
                {
                    item.GiveFocus = true;
                }
                AvailableLinesOrRegisters.Add(item);
            }
        }

        /// <summary>
        /// Collects the count line model of each in-use entry in list order and asks the device
        /// model to create the register. Item1 reports success, and Item2 carries the failure text
        /// shown to the user; on success the settings are written to the unit.
        /// </summary>
        internal override void AddRegister()
        {
            List<IndividualCountLineModel> countLines = new List<IndividualCountLineModel>();

            foreach (var counter in LinesOrRegistersInUse)
            {
                countLines.Add(counter.Model.CountLineModel);
            }

            Tuple<bool, string> result = null;
            result = AlgorithmLayer.DeviceModel.CreateAlternativeRegister(Description, countLines);

            if (result.Item1 == true)
                WriteSettingsToUnit();
            else
                ShowCreationErrorMessage(result.Item2);
        }

        /// <summary>
        /// Like AddRegister, but it modifies counterModel and reports failure through the
        /// modification error dialog.
        /// </summary>
        internal override void EditRegister()
        {
            List<IndividualCountLineModel> countLines = new List<IndividualCountLineModel>();

            foreach (var counter in LinesOrRegistersInUse)
            {
                countLines.Add(counter.Model.CountLineModel);
            }

            Tuple<bool, string> result = null;
            result = AlgorithmLayer.DeviceModel.ModifyAlternativeRegister(counterModel, Description, countLines);

            if (result.Item1 == true)
                WriteSettingsToUnit();
            else
                ShowModificationErrorMessage(result.Item2);
        }

        /// <summary>
        /// Every enabled count line becomes an available entry, paired with its basic counter and
        /// the line's own parent build version; nothing starts in use.
        /// </summary>
        protected override void InitialiseLinesForAdd()
        {
            foreach (IndividualCountLineModel countline in AlgorithmLayer.DeviceModel.CountLines.CountLines.Where<IndividualCountLineModel>(cl => cl.Enabled == true))
            {
                IndividualCounterModel counter = AlgorithmLayer.DeviceModel.Counters.GetBasicCounterForLine(countline.Index);
                RegisterModel model = new RegisterModel(counter, countline, countline.PhysicalParentBuildVersion);
                RegisterViewModel vm = new RegisterViewModel(model);
                AvailableLinesOrRegisters.Add(vm);
            }
        }

        /// <summary>
        /// In-use entries keep the order GetAlternativeRegisterParts returns and are not filtered
        /// by Enabled. The available query is deferred, so its Contains checks against the in-use
        /// parts run only when the second loop enumerates it.
        /// </summary>
        protected override void InitialiseLinesForEdit()
        {
            IEnumerable<IndividualCountLineModel> countlinesInUse = AlgorithmLayer.DeviceModel.GetAlternativeRegisterParts(counterModel);
            IEnumerable<IndividualCountLineModel> countlinesAvailable = AlgorithmLayer.DeviceModel.CountLines.CountLines.Where<IndividualCountLineModel>(cl => cl.Enabled == true && !countlinesInUse.Contains(cl));

            foreach (IndividualCountLineModel countline in countlinesInUse)
            {
                IndividualCounterModel counter = AlgorithmLayer.DeviceModel.Counters.GetBasicCounterForLine(countline.Index);
                RegisterModel model = new RegisterModel(counter, countline, countline.PhysicalParentBuildVersion);
                RegisterViewModel vm = new RegisterViewModel(model);
                LinesOrRegistersInUse.Add(vm);
            }

            foreach (IndividualCountLineModel countline in countlinesAvailable)
            {
                IndividualCounterModel counter = AlgorithmLayer.DeviceModel.Counters.GetBasicCounterForLine(countline.Index);
                RegisterModel model = new RegisterModel(counter, countline, countline.PhysicalParentBuildVersion);
                RegisterViewModel vm = new RegisterViewModel(model);
                AvailableLinesOrRegisters.Add(vm);
            }
        }
    }
}
