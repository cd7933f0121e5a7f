/*
 * View model for the sequential-register dialog, where the user picks between 2 and 8 enabled
 * count lines in an immediate count mode and orders the in-use list with per-entry up and down
 * commands. Each entry gets move-up and move-down commands bound to this view model. After each
 * move between lists or reorder, UpdateUpDownButtons asks every in-use entry to refresh its
 * arrows. Create and modify pass the in-use lines in list order to the device model, with the same
 * success and failure handling as the alternative register.
 */
using System.Collections.Generic;
using System.Linq;
using JaldeRix.Commands;
using EVRONO.Windows;
using PeopleCounterModel;

namespace EVRONO
{
    public class AddSequentialRegisterViewModel : AddAdvancedRegisterViewModel
    {
        /// <summary>
        /// The register being edited; it is read only by EditRegister and InitialiseLinesForEdit.
        /// </summary>
        private IndividualCounterModel counterModel;

        internal AddSequentialRegisterViewModel(UniversalModel.PeopleCounterAlgorithmLayer algIn, string description, bool edit, IndividualCounterModel counter)
            : base(algIn, description, edit)
        {
            counterModel = counter;
        }

        protected override string AddDialogTitle
        {
            get { return Resource.ADD_SEQUENTIAL_REGISTER; }
        }

        protected override string EditDialogTitle
        {
            get { return Resource.EDIT_SEQUENTIAL_REGISTER; }
        }

        /// <summary>
        /// Same bounds as the alternative register: the add button needs two to eight lines in use.
        /// </summary>
        protected override int MinRequiredRegistersOrLines
        {
            get { return 2; }
        }

        protected override int MaxAllowedRegistersOrLines
        {
            get { return 8; }
        }

        /// <summary>
        /// countLines keeps the in-use list order, so reordering with the up and down commands
        /// changes the order passed to CreateSequentialRegister.
        /// </summary>
        internal override void AddRegister()
        {
            List<IndividualCountLineModel> countLines = new List<IndividualCountLineModel>();

            foreach (var counter in LinesOrRegistersInUse)
            {
                countLines.Add(counter.Model.CountLineModel);
            }

            System.Tuple<bool, string> result = null;
            result = AlgorithmLayer.DeviceModel.CreateSequentialRegister(Description, countLines);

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

            System.Tuple<bool, string> result = null;
            result = AlgorithmLayer.DeviceModel.ModifySequentialRegister(counterModel, Description, countLines);

            if (result.Item1 == true)
                WriteSettingsToUnit();
            else
                ShowModificationErrorMessage(result.Item2);
        }

        /// <summary>
        /// The base move appends the item, making it the new last entry, so the arrows of every
        /// in-use entry are refreshed afterwards.
        /// </summary>
        internal override void MoveToLinesOrRegistersInUse(object o)
        {
            base.MoveToLinesOrRegistersInUse(o);
            UpdateUpDownButtons();
        }

        /// <summary>
        /// Same re-sorting by count line number as the alternative register, followed by an arrow
        /// refresh, because removing an entry can change which in-use entry is first or last.
        /// </summary>
        internal override void MoveToAvailableLinesOrRegisters(object o)
        {
            string identity = (o as RegisterViewModel).Identity;
            base.MoveToAvailableLinesOrRegisters(o);

            List<RegisterViewModel> sortTemp = new List<RegisterViewModel>();

            foreach (var item in AvailableLinesOrRegisters)
            {
                sortTemp.Add(item);
            }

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
            UpdateUpDownButtons();
        }

        /// <summary>
        /// Swaps the entry with its predecessor. Example: with A, B, C in use, moving C from index
        /// 2 takes B at 1 as other; removing both leaves A, inserting C at 1 gives A, C, and
        /// inserting B at 2 gives A, C, B. The lower index is inserted first, so both insert
        /// positions stay in range.
        /// </summary>
        protected void ExecuteMoveUp(object obj)
        {
            RegisterViewModel rvm = obj as RegisterViewModel;

            if (rvm != null)
            {
                int index = LinesOrRegistersInUse.IndexOf(rvm);
                int newIndex = index - 1; // Move one position up

                RegisterViewModel other = LinesOrRegistersInUse[newIndex];

                // Remove (and insert) both to retain "correct" item index order w.r.t. ListView
                LinesOrRegistersInUse.Remove(rvm);
                LinesOrRegistersInUse.Remove(other);
                LinesOrRegistersInUse.Insert(newIndex, rvm);
                LinesOrRegistersInUse.Insert(index, other);
            }
            UpdateUpDownButtons();
        }

        /// <summary>
        /// Looks only at position in the in-use list: the first entry cannot move up, and a
        /// parameter that is not a RegisterViewModel gives false.
        /// </summary>
        protected bool CanExecuteMoveUp(object obj)
        {
            RegisterViewModel rvm = obj as RegisterViewModel;

            if (rvm != null)
            {
                int index = LinesOrRegistersInUse.IndexOf(rvm);

                // Can't move the item with index 0 closer to 0.
                if (index == 0)
                    return false;
                else
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Swaps the entry with its successor. Example: with A, B, C in use, moving A from index 0
        /// takes B as other; removing both leaves C, inserting B at 0 gives B, C, and inserting A
        /// at 1 gives B, A, C.
        /// </summary>
        protected void ExecuteMoveDown(object obj)
        {
            RegisterViewModel rvm = obj as RegisterViewModel;

            if (rvm != null)
            {
                int index = LinesOrRegistersInUse.IndexOf(rvm);
                int newIndex = index + 1; // Move one position down

                RegisterViewModel other = LinesOrRegistersInUse[newIndex];

                // Remove (and insert) both to retain "correct" item index order w.r.t. ListView
                LinesOrRegistersInUse.Remove(rvm);
                LinesOrRegistersInUse.Remove(other);
                LinesOrRegistersInUse.Insert(index, other);
                LinesOrRegistersInUse.Insert(newIndex, rvm);
            }
            UpdateUpDownButtons();
        }

        /// <summary>
        /// The last entry cannot move down; with three entries, index 2 gives false and indexes 0
        /// and 1 give true.
        /// </summary>
        protected bool CanExecuteMoveDown(object obj)
        {
            RegisterViewModel rvm = obj as RegisterViewModel;

            if (rvm != null)
            {
                int index = LinesOrRegistersInUse.IndexOf(rvm);

                // Can't move with index count-1 further down
                if (index == LinesOrRegistersInUse.Count - 1)
                    return false;
                else
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only enabled lines in an immediate count mode can be used. New entries take the group
        /// master's build version, whereas edit mode uses each line's own parent build version.
        /// </summary>
        protected override void InitialiseLinesForAdd()
        {
            // Lines that are disabled or not in an immediate count mode are never offered. Each
            // accepted line becomes an available entry with both arrows visible and move commands
            // bound to this view model.
            foreach (IndividualCountLineModel countline in AlgorithmLayer.DeviceModel.CountLines.CountLines)
            {
                if (countline.Enabled == true
                    && (countline.CountMode == CountMode.IMMEDIATE || countline.CountMode == CountMode.IMMEDIATE_ANTI_DITHER))
                {
                    IndividualCounterModel counter = AlgorithmLayer.DeviceModel.Counters.GetBasicCounterForLine(countline.Index);
                    RegisterModel model = new RegisterModel(counter, countline, AlgorithmLayer.GroupModel.Master.BuildVersion);
                    RegisterViewModel vm = new RegisterViewModel(model);
                    // Both arrows start visible here; UpdateUpDownButtons refreshes them once
                    // entries move into use.
                    vm.ShowUp = true;
                    vm.ShowDown = true;
                    vm.MoveDownCommand = new DelegateCommand(ExecuteMoveDown, CanExecuteMoveDown);
                    vm.MoveUpCommand = new DelegateCommand(ExecuteMoveUp, CanExecuteMoveUp);
                    AvailableLinesOrRegisters.Add(vm);
                }
            }
        }

        /// <summary>
        /// In-use entries keep the order GetSequentialRegisterParts returns and are not filtered by
        /// enabled state or count mode. Available entries are enabled, immediate-mode lines that
        /// are not already in use. That query is deferred, so its Contains checks run when the last
        /// loop enumerates it.
        /// </summary>
        protected override void InitialiseLinesForEdit()
        {
            IEnumerable<IndividualCountLineModel> countlinesInUse = AlgorithmLayer.DeviceModel.GetSequentialRegisterParts(counterModel);
            IEnumerable<IndividualCountLineModel> countlinesAvailable = AlgorithmLayer.DeviceModel.CountLines.CountLines.Where<IndividualCountLineModel>(
                c => countlinesInUse.Contains(c) == false
                    && c.Enabled == true 
                    && (c.CountMode == CountMode.IMMEDIATE || c.CountMode == CountMode.IMMEDIATE_ANTI_DITHER));

            foreach (IndividualCountLineModel countline in countlinesInUse)
            {
                IndividualCounterModel counter = AlgorithmLayer.DeviceModel.Counters.GetBasicCounterForLine(countline.Index);
                RegisterModel model = new RegisterModel(counter, countline, countline.PhysicalParentBuildVersion);
                RegisterViewModel vm = new RegisterViewModel(model);
                vm.ShowUp = true;
                vm.ShowDown = true;
                vm.MoveDownCommand = new DelegateCommand(ExecuteMoveDown, CanExecuteMoveDown);
                vm.MoveUpCommand = new DelegateCommand(ExecuteMoveUp, CanExecuteMoveUp);
                LinesOrRegistersInUse.Add(vm);
            }

            // Hides the up arrow of the first in-use entry and the down arrow of the last, so with
            // one entry both arrows of that entry are hidden. The guard avoids First and Last
            // throwing on an empty list.
            if (LinesOrRegistersInUse.Count > 0)
            {
                LinesOrRegistersInUse.First().ShowUp = false;
                LinesOrRegistersInUse.Last().ShowDown = false;
            }

            foreach (IndividualCountLineModel countline in countlinesAvailable)
            {
                IndividualCounterModel counter = AlgorithmLayer.DeviceModel.Counters.GetBasicCounterForLine(countline.Index);
                RegisterModel model = new RegisterModel(counter, countline, countline.PhysicalParentBuildVersion);
                RegisterViewModel vm = new RegisterViewModel(model);
                vm.ShowUp = true;
                vm.ShowDown = true;
                vm.MoveDownCommand = new DelegateCommand(ExecuteMoveDown, CanExecuteMoveDown);
                vm.MoveUpCommand = new DelegateCommand(ExecuteMoveUp, CanExecuteMoveUp);
                AvailableLinesOrRegisters.Add(vm);
            }
        }

        /// <summary>
        /// Lets each in-use entry refresh its own arrows; entries in the available list are not
        /// touched.
        /// </summary>
        private void UpdateUpDownButtons()
        {
            foreach (RegisterViewModel avm in LinesOrRegistersInUse)
            {
                avm.UpdateUpDownButtons();
            }
        }
    }
}
