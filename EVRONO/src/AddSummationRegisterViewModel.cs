using System.Collections.Generic;
using System.Linq;
using UniversalModel;
namespace EVRONO
{
    /// <summary>
    /// VM for adding and editing summation registers
    /// </summary>
    public class AddSummationRegisterViewModel : AddAdvancedRegisterViewModel
    {
        /// <summary>
        /// The count model if editing
        /// </summary>
        private PeopleCounterModel.IndividualCounterModel counterModel;

        /// <summary>
        /// Sort key selector for the available registers
        /// </summary>
        private static System.Func<RegisterViewModel, ushort> ps;

        /// <summary>
        /// Build the VM for the specified alg layer
        /// </summary>
        /// <param name="algIn">The alg layer</param>
        /// <param name="description">The description for the count line</param>
        /// <param name="edit">Whether we are editing this count line</param>
        /// <param name="counter">The count if editing</param>
        internal AddSummationRegisterViewModel(PeopleCounterAlgorithmLayer algIn, string description, bool edit, PeopleCounterModel.IndividualCounterModel counter)
            : base(algIn, description, edit)
        {
            // Null when adding; EditRegister and InitialiseLinesForEdit dereference it, so it must
            // be set whenever edit is true.
            this.counterModel = counter;
        }

        /// <summary>
        /// Gets the Add Dialog Title
        /// </summary>
        protected override string AddDialogTitle
        {
            get { return EVRONO.Windows.Resource.ADD_SUMMATION_REGISTER; }
        }

        /// <summary>
        /// Gets the Edit Dialog Title
        /// </summary>
        protected override string EditDialogTitle
        {
            get { return EVRONO.Windows.Resource.EDIT_SUMMATION_REGISTER; }
        }

        /// <summary>
        /// Gets the min required registers
        /// </summary>
        protected override int MinRequiredRegistersOrLines
        {
            // A summation register needs at least one term and allows at most eight.
            get { return 1; }
        }

        /// <summary>
        /// Gets the max allowed registers
        /// </summary>
        protected override int MaxAllowedRegistersOrLines
        {
            get { return 8; }
        }

        /// <summary>
        /// Moves back into the available lines
        /// </summary>
        /// <param name="o">The object to move back</param>
        internal override void MoveToAvailableLinesOrRegisters(object o)
        {
            // This is a bit of a hack to get focus back into the move button

            string id = (o as RegisterViewModel).Identity;

            // The base call moves the register into the available list; the list is then rebuilt
            // so it stays ordered by counter index rather than by the order of removal.
            base.MoveToAvailableLinesOrRegisters(o);

            // Now sort by count counter
            List<RegisterViewModel> tosort = new List<RegisterViewModel>();

            foreach (RegisterViewModel r in this.AvailableLinesOrRegisters)
            {
                tosort.Add(r);
            }


            // Sorting a copy is required because the collection is cleared before refilling;
            // enumerating AvailableLinesOrRegisters directly would be emptied mid-query by the
            // deferred LINQ evaluation.
            var sorted = from l in tosort
                         orderby l.Model.CounterModel.CounterIndex
                         select l;

            // Clearing and re-adding raises collection change notifications for every item, so
            // bound views redraw the whole list.
            this.AvailableLinesOrRegisters.Clear();
            foreach (RegisterViewModel l in sorted)
            {
                // Only the register that was just moved back gets GiveFocus, so the view can put
                // focus on it after the list is rebuilt.
                if (l.Identity == id)
                {
                    l.GiveFocus = true;
                }

                this.AvailableLinesOrRegisters.Add(l);
            }

        }

        /// <summary>
        /// Add the register to the counter
        /// </summary>
        internal override void AddRegister()
        {
            // Keyed by counter model, so the same counter appearing twice in the in-use list makes
            // Dictionary.Add throw; the value is true when the term is subtracted.
            Dictionary<PeopleCounterModel.IndividualCounterModel, bool> counterTerms = new Dictionary<PeopleCounterModel.IndividualCounterModel, bool>();
            foreach (RegisterViewModel rvm in this.LinesOrRegistersInUse)
            {
                counterTerms.Add(rvm.Model.CounterModel, rvm.Subtract);
            }

            // On success the device model is written to the unit; on failure nothing is sent and
            // the returned message is shown instead.
            System.Tuple<bool, string> retval = null;
            {
                retval = this.AlgorithmLayer.DeviceModel.CreateSummationRegister(this.Description, counterTerms);
                if (retval.Item1 == true)
                {
                    this.WriteSettingsToUnit();
                }
                else
                {
                    this.ShowCreationErrorMessage(retval.Item2);
                }
            }
        }

        /// <summary>
        /// Edit the register to the counter
        /// </summary>
        internal override void EditRegister()
        {
            Dictionary<PeopleCounterModel.IndividualCounterModel, bool> counterTerms = new Dictionary<PeopleCounterModel.IndividualCounterModel, bool>();
            foreach (RegisterViewModel rvm in this.LinesOrRegistersInUse)
            {
                counterTerms.Add(rvm.Model.CounterModel, rvm.Subtract);
            }

            System.Tuple<bool, string> retval = null;

                // The counter being edited is passed so the device model modifies that register
                // rather than creating a new one.
                retval = this.AlgorithmLayer.DeviceModel.ModifySummationRegister(this.counterModel, this.Description, counterTerms);
                if (retval.Item1 == true)
                {
                    this.WriteSettingsToUnit();
                }
                else
                {
                    this.ShowModificationErrorMessage(retval.Item2);
                }
            
        }

        /// <summary>
        /// Find the available lines for an add
        /// </summary>
        protected override void InitialiseLinesForAdd()
        {            
            foreach (var c in this.AlgorithmLayer.DeviceModel.Counters.Counters)
            {
                // Disabled counter slots are skipped, so only the registers in use can be
                // summed.
                if (c.CounterType != PeopleCounterModel.AvailableCounterTypes.DISABLED) // Only registers can be used
                {
                    PeopleCounterModel.IndividualCountLineModel countline = null;
                    // A line register is linked to a count line by the first L operand of its
                    // first script stack; this throws if the script has no stack or no L
                    // operand, and First throws if no count line has that index.
                    if (c.CounterType == PeopleCounterModel.AvailableCounterTypes.BASIC_LINE)
                    {
                        // Drill down into the script
                        var lineIndex = c.CounterScript.GetAllStacks()[0].GetOperandsByType(PeopleCounterModel.CounterScriptOperand.OP.L)[0].OperandIndex;
                        countline = this.AlgorithmLayer.DeviceModel.CountLines.CountLines.First(line => line.Index == lineIndex);
                    }

                    // Every register in use is offered, whatever its type; only line registers
                    // carry a count line, others pass null.
                    RegisterModel rm = new RegisterModel(c, countline, this.AlgorithmLayer.GroupModel.Master.BuildVersion);
                    RegisterViewModel rvm = new RegisterViewModel(rm);
                    this.AvailableLinesOrRegisters.Add(rvm);
                }
            }
        }

        /// <summary>
        /// Initialises the available lines if an edit
        /// </summary>
        protected override void InitialiseLinesForEdit()
        {
            // The parts of the register being edited become the in-use list, each keeping its
            // subtract flag.
            Dictionary<PeopleCounterModel.IndividualCounterModel, bool> countersInUse = this.AlgorithmLayer.DeviceModel.GetSummationRegisterParts(this.counterModel);

            // A counter is offered as available only if it is not already a term, is not a
            // register, and is not the counter being edited, so a register cannot be added to
            // itself.
            var availableCounters = this.AlgorithmLayer.DeviceModel.Counters.Counters.
                Where(c => (!countersInUse.ContainsKey(c) && c.CounterType != PeopleCounterModel.AvailableCounterTypes.DISABLED)
                && (c.CounterIndex != this.counterModel.CounterIndex));
            foreach (var term in countersInUse)
            {
                var rm = new RegisterModel(term.Key, this.GetCountlineFromCounter(term.Key), this.AlgorithmLayer.GroupModel.Master.BuildVersion);
                RegisterViewModel rvm = new RegisterViewModel(rm);
                rvm.Subtract = term.Value;
                this.LinesOrRegistersInUse.Add(rvm);
            }

            foreach (var availCounter in availableCounters)
            {
                var rm = new RegisterModel(availCounter, this.GetCountlineFromCounter(availCounter), this.AlgorithmLayer.GroupModel.Master.BuildVersion);
                RegisterViewModel rvm = new RegisterViewModel(rm);
                this.AvailableLinesOrRegisters.Add(rvm);
            }
        }

        /// <summary>
        /// Get the count line from the counter
        /// </summary>
        /// <param name="counter">The counter</param>
        /// <returns>The count line</returns>
        private PeopleCounterModel.IndividualCountLineModel GetCountlineFromCounter(PeopleCounterModel.IndividualCounterModel counter)
        {
            // Returns null for any counter that is not a line register.
            PeopleCounterModel.IndividualCountLineModel retval = null;
            if (counter.CounterType == PeopleCounterModel.AvailableCounterTypes.BASIC_LINE)
            {
                // Drill down into the script
                var lineIndex = counter.CounterScript.GetAllStacks()[0].GetOperandsByType(PeopleCounterModel.CounterScriptOperand.OP.L)[0].OperandIndex;
                retval = this.AlgorithmLayer.DeviceModel.CountLines.CountLines.First(line => line.Index == lineIndex);
            }

            return retval;
        }

    }
}
