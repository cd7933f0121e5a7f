/*
 * Keeps the ordered list of counters, each holding a rule script read from one counter-rule flash
 * entry, and classifies each script by matching its text against regex templates. Scripts refer to
 * other counters by index through C operands. GetDependantCounters finds those references, and
 * every reordering step rewrites them so that they keep pointing at the same counter.
 * CompactCounterList moves disabled counters to the end of the list; removing a counter depends on
 * it. ParseFlashEntries builds the list from the rule entries plus a status byte array, and
 * CreateFlashEntries writes the list back in slot order. Both of them, and
 * GetRequiredFlashSettingIDs, work only for builds above the CAN IO support minimum.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DorlaTia.BlackfinCore;
using UniversalModel;
namespace PeopleCounterModel
{
	internal class CountersModel
	{
		/// <summary>
		/// ALL also treats the operands of a basic counter's own script as dependencies, so other
		/// counters using the same line count as dependants. C_TYPE_ONLY looks only for references
		/// to the counter itself.
		/// </summary>
		internal enum DepedancySearchType
		{
			ALL,
			C_TYPE_ONLY
		}

		/// <summary>
		/// Pairs a regex with the counter type it implies. The mappings are tried in order and the
		/// first match wins.
		/// </summary>
		private class CounterModelRuleMapping
		{
			public string RuleTemplate
			{
				get;
				set;
			}

			public AvailableCounterTypes RuleType
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Example: a script string of "L3;" is a basic line counter, and "E0;" is a basic external
		/// counter.
		/// </summary>
		private const string BASIC_LINE_COUNTER_RULE_TEMPLATE = "^L[0-9]+;$";

		private const string BASIC_EXTERNAL_COUNTER_RULE_TEMPLATE = "^E[0-9]+;$";

		private const string SEQ_COUNTER_RULE_TEMPLATE = "^L[0-9]+,L[0-9]+,T,(?:L[0-9]+,T,){0,6}G,\\x2A;$";

		private const string ALT_COUNTER_RULE_TEMPLATE = "^L[0-9]+,L[0-9]+,\\x7C,(?:L[0-9]+,\\x7C,){0,6}G,\\x2A,S;$";

		private const string SUMMATION_COUNTER_RULE_TEMPLATE = "(?:C[0-9]+(?:,-)*;){1,6}";

		private const string TAMPER_COUNTER_RULE_TEMPLATE = "^A;$";

		/// <summary>
		/// Filled once by the static constructor with every ID from FKE_COUNTER_RULE00 through
		/// FKE_COUNTER_RULE31, plus FKE_COUNTER_STATUS.
		/// </summary>
		private static readonly List<ushort> RequiredFlashSettingIDs = new List<ushort>();

		private readonly List<IndividualCounterModel> m_counters;

		/// <summary>
		/// Each access wraps the live list in a new read-only view. Later changes to m_counters
		/// show through it, but callers cannot add or remove items.
		/// </summary>
		public ReadOnlyCollection<IndividualCounterModel> Counters => new ReadOnlyCollection<IndividualCounterModel>(m_counters);

		private readonly List<CounterModelRuleMapping> m_ruleMappings = new List<CounterModelRuleMapping>();

		static CountersModel()
		{
			for (ushort counterFlashId = (ushort)Flash_Countlines.FKE_COUNTER_RULE00; counterFlashId <= (ushort)Flash_Countlines.FKE_COUNTER_RULE31; counterFlashId = (ushort)(counterFlashId + 1))
			{
				RequiredFlashSettingIDs.Add(counterFlashId);
			}
			RequiredFlashSettingIDs.Add((ushort)Flash_Countlines.FKE_COUNTER_STATUS);
		}

		/// <summary>
		/// For older builds, no counter entries are required, so an empty collection is returned.
		/// </summary>
		internal static ReadOnlyCollection<ushort> GetRequiredFlashSettingIDs(string buildVersion)
		{
			if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
			{
				return new ReadOnlyCollection<ushort>(RequiredFlashSettingIDs);
			}
			return new ReadOnlyCollection<ushort>(new List<ushort>());
		}

		internal CountersModel()
		{
			m_counters = new List<IndividualCounterModel>();
			m_ruleMappings.Add(new CounterModelRuleMapping
			{
				RuleTemplate = BASIC_LINE_COUNTER_RULE_TEMPLATE,
				RuleType = AvailableCounterTypes.BASIC_LINE
			});
			m_ruleMappings.Add(new CounterModelRuleMapping
			{
				RuleTemplate = BASIC_EXTERNAL_COUNTER_RULE_TEMPLATE,
				RuleType = AvailableCounterTypes.BASIC_EXTERNAL
			});
			m_ruleMappings.Add(new CounterModelRuleMapping
			{
				RuleTemplate = SEQ_COUNTER_RULE_TEMPLATE,
				RuleType = AvailableCounterTypes.SEQUENTIAL
			});
			m_ruleMappings.Add(new CounterModelRuleMapping
			{
				RuleTemplate = ALT_COUNTER_RULE_TEMPLATE,
				RuleType = AvailableCounterTypes.ALTERNATIVE
			});
			// Anchored summation pattern: one to six groups of a C index, each optionally followed
			// by ",-" and ending in ";". For example, "C1;C2,-;" matches.
			m_ruleMappings.Add(new CounterModelRuleMapping
			{
				RuleTemplate = "^(?:C[0-9]+(?:,-)*;){1,6}$",
				RuleType = AvailableCounterTypes.SUMMATION
			});
			m_ruleMappings.Add(new CounterModelRuleMapping
			{
				RuleTemplate = TAMPER_COUNTER_RULE_TEMPLATE,
				RuleType = AvailableCounterTypes.TAMPER
			});
		}

		internal void Reset()
		{
			m_counters.Clear();
		}

		/// <summary>
		/// Disabled counters are skipped. The first script that fails its check returns false, and
		/// an empty list counts as valid.
		/// </summary>
		internal bool ValidateAllCounters()
		{
			foreach (IndividualCounterModel counter in Counters)
			{
				if (counter.CounterType != AvailableCounterTypes.DISABLED && !counter.CounterScript.CheckScriptModel())
				{
					return false;
				}
			}
			return true;
		}

		internal int GetNumberOfFreeCounters()
		{
			int freeCount = 0;
			foreach (IndividualCounterModel counter in Counters)
			{
				if (counter.CounterType == AvailableCounterTypes.DISABLED)
				{
					freeCount++;
				}
			}
			return freeCount;
		}

		internal int GetNumberOfCountersInUse()
		{
			int inUseCount = 0;
			foreach (IndividualCounterModel counter in Counters)
			{
				if (counter.CounterType != AvailableCounterTypes.DISABLED)
				{
					inUseCount++;
				}
			}
			return inUseCount;
		}

		/// <summary>
		/// Returns the first disabled counter in list order, or null when every slot is in use.
		/// </summary>
		internal IndividualCounterModel GetFreeDisabledCounter()
		{
			foreach (IndividualCounterModel counter in m_counters)
			{
				if (AvailableCounterTypes.DISABLED == counter.CounterType)
				{
					return counter;
				}
			}
			return null;
		}

		/// <summary>
		/// Sums over every counter, disabled ones included. ParseFlashEntries rejects a total above
		/// 64.
		/// </summary>
		internal int GetTotalPersistantOperators()
		{
			int totalOperators = 0;
			foreach (IndividualCounterModel counter in Counters)
			{
				totalOperators += counter.CounterScript.TotalPersistantStateOperatorCount();
			}
			return totalOperators;
		}

		/// <summary>
		/// Counters are compared by CounterIndex. The result is true whenever no other counter is
		/// enabled, even if counterModel itself is disabled.
		/// </summary>
		internal bool IsOnlyCounterEnabled(IndividualCounterModel counterModel)
		{
			byte otherEnabledCount = 0;
			foreach (IndividualCounterModel counter in Counters)
			{
				if (counter.CounterIndex != counterModel.CounterIndex && counter.CounterType != AvailableCounterTypes.DISABLED)
				{
					otherEnabledCount++;
				}
			}
			if (otherEnabledCount != 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only BASIC_LINE counters are parsed for their line number. The first one on lineIndex is
		/// returned, or null if there is none.
		/// </summary>
		internal IndividualCounterModel GetBasicCounterForLine(ushort lineIndex)
		{
			foreach (IndividualCounterModel counter in Counters)
			{
				if (AvailableCounterTypes.BASIC_LINE == counter.CounterType)
				{
					BasicCounterParserInfo lineCounterModel = BasicCounterParser.ExtractBasicCounterInformation(counter);
					if (lineCounterModel.LineNumber == lineIndex)
					{
						return counter;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Disables the counter and compacts the list when no counter refers to it, or when none of
		/// the counters that refer to it is a summation; an empty list is returned in both cases.
		/// If any summation counter refers to it, nothing changes and the full dependant list is
		/// returned, so the caller can see what blocks the removal.
		/// </summary>
		internal List<IndividualCounterModel> RemoveCounterLeaveAssociatedEntities(IndividualCounterModel counterModel)
		{
			if (counterModel == null)
			{
				throw new ArgumentNullException("counterModel", MethodBase.GetCurrentMethod().Name + " counterModel can not be null");
			}
			List<IndividualCounterModel> dependantCounters = GetDependantCounters(counterModel, DepedancySearchType.C_TYPE_ONLY);
			if (dependantCounters.Count == 0)
			{
				if (counterModel != null)
				{
					counterModel.CounterType = AvailableCounterTypes.DISABLED;
				}
				CompactCounterList();
			}
			else
			{
				bool hasSummationDependant = false;
				foreach (IndividualCounterModel item in dependantCounters)
				{
					if (item.CounterType == AvailableCounterTypes.SUMMATION)
					{
						hasSummationDependant = true;
					}
				}
				if (!hasSummationDependant)
				{
					dependantCounters.Clear();
					if (counterModel != null)
					{
						counterModel.CounterType = AvailableCounterTypes.DISABLED;
					}
					CompactCounterList();
				}
			}
			return dependantCounters;
		}

		/// <summary>
		/// Each pass swaps the first enabled counter found after a disabled slot up by one,
		/// rewriting references on the way. Trace for [A, -, -, B]: the first pass gives [A, -, B,
		/// -], the second gives [A, B, -, -], and the third finds no enabled counter after slot 2
		/// and stops.
		/// </summary>
		internal void CompactCounterList()
		{
			bool doneCompacting = false;
			while (!doneCompacting)
			{
				int firstDisabledIndex = -1;
				int firstEnabledAfterDisabledIndex = -1;
				for (int i = 0; i < Counters.Count; i++)
				{
					if (Counters[i].CounterType == AvailableCounterTypes.DISABLED)
					{
						firstDisabledIndex = i;
						break;
					}
				}
				if (-1 == firstDisabledIndex)
				{
					doneCompacting = true;
					continue;
				}
				for (int j = firstDisabledIndex; j < Counters.Count; j++)
				{
					if (Counters[j].CounterType != AvailableCounterTypes.DISABLED)
					{
						firstEnabledAfterDisabledIndex = j;
						break;
					}
				}
				if (-1 == firstEnabledAfterDisabledIndex)
				{
					doneCompacting = true;
					continue;
				}
				// The slot above is known to be disabled, because every slot from
				// firstDisabledIndex up to this one is disabled.
				MoveCounterUpOneInList(Counters[firstEnabledAfterDisabledIndex]);
				// The slot the counter just left is marked DISABLED.
				Counters[firstEnabledAfterDisabledIndex].CounterType = AvailableCounterTypes.DISABLED;
			}
		}

		/// <summary>
		/// In each given script, renames every C operand with index currentLocation to newLocation.
		/// An empty list or an unchanged index does nothing.
		/// </summary>
		private void SwapCounterInDependancies(List<IndividualCounterModel> dep, ushort currentLocation, ushort newLocation)
		{
			if (dep == null)
			{
				throw new ArgumentNullException("dep", MethodBase.GetCurrentMethod().Name + " dep can not be null");
			}
			if (dep.Count == 0 || currentLocation == newLocation)
			{
				return;
			}
			foreach (IndividualCounterModel item in dep)
			{
				item.CounterScript.ChangeAllOperandIndexes(new CounterScriptOperand
				{
					OperandType = CounterScriptOperand.OP.C,
					OperandIndex = currentLocation
				}, newLocation);
			}
		}

		private void SwapCounterIndexesInRules(IndividualCounterModel counter1, IndividualCounterModel counter2)
		{
			if (counter1 == null)
			{
				throw new ArgumentNullException("register1", MethodBase.GetCurrentMethod().Name + " register1 can not be null");
			}
			if (counter2 == null)
			{
				throw new ArgumentNullException("register2", MethodBase.GetCurrentMethod().Name + " register2 can not be null");
			}
			if (counter1.Equals(counter2))
			{
				return;
			}
			List<IndividualCounterModel> counter1Dependants = GetDependantCounters(counter1, DepedancySearchType.C_TYPE_ONLY);
			List<IndividualCounterModel> counter2Dependants = GetDependantCounters(counter2, DepedancySearchType.C_TYPE_ONLY);
			if (counter1.CounterType != AvailableCounterTypes.DISABLED && counter1.CounterScript.ContainsOperand(new CounterScriptOperand
			{
				OperandType = CounterScriptOperand.OP.C,
				OperandIndex = counter1.CounterIndex
			}))
			{
				counter1Dependants.Add(counter1);
			}
			if (counter2.CounterType != AvailableCounterTypes.DISABLED && counter2.CounterScript.ContainsOperand(new CounterScriptOperand
			{
				OperandType = CounterScriptOperand.OP.C,
				OperandIndex = counter2.CounterIndex
			}))
			{
				counter2Dependants.Add(counter2);
			}
			// Renaming goes through the temporary indices 65535 and 65534. With indices 2 and 3, a
			// direct C2→3 followed by C3→2 would turn both references into C2. The sequence
			// C2→65535, C3→65534, 65535→3, 65534→2 swaps them correctly, even in a script that
			// refers to both.
			SwapCounterInDependancies(counter1Dependants, counter1.CounterIndex, ushort.MaxValue);
			SwapCounterInDependancies(counter2Dependants, counter2.CounterIndex, 65534);
			SwapCounterInDependancies(counter1Dependants, ushort.MaxValue, counter2.CounterIndex);
			SwapCounterInDependancies(counter2Dependants, 65534, counter1.CounterIndex);
			// Swaps the counters' data while each keeps its flash ID, so each list slot stays tied
			// to the same flash entry.
			IndividualCounterModel.SwapEntriesDataNotFlashID(counter1, counter2);
		}

		/// <summary>
		/// The first counter is left in place. A counter that is not in the list throws. Otherwise
		/// the counter swaps with its predecessor through SwapCounterIndexesInRules.
		/// </summary>
		internal void MoveCounterUpOneInList(IndividualCounterModel counter)
		{
			if (counter == null)
			{
				throw new ArgumentNullException("counter", MethodBase.GetCurrentMethod().Name + " counter can not be null");
			}
			if (counter.Equals(Counters[0]))
			{
				return;
			}
			int counterPosition = -1;
			for (int i = 0; i < Counters.Count; i++)
			{
				if (Counters[i].Equals(counter))
				{
					counterPosition = i;
					break;
				}
			}
			if (counterPosition == -1)
			{
				throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " register not in main Registers list");
			}
			IndividualCounterModel previousCounter = Counters[counterPosition - 1];
			SwapCounterIndexesInRules(counter, previousCounter);
		}

		/// <summary>
		/// Mirror of MoveCounterUpOneInList: the last counter is left in place, and any other
		/// counter swaps with its successor.
		/// </summary>
		internal void MoveCounterDownOneInList(IndividualCounterModel counter)
		{
			if (counter == null)
			{
				throw new ArgumentNullException("register", MethodBase.GetCurrentMethod().Name + " register can not be null");
			}
			if (counter.Equals(Counters[Counters.Count - 1]))
			{
				return;
			}
			int counterPosition = -1;
			for (int i = 0; i < Counters.Count; i++)
			{
				if (Counters[i].Equals(counter))
				{
					counterPosition = i;
					break;
				}
			}
			if (counterPosition == -1)
			{
				throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " register not in main Registers list");
			}
			IndividualCounterModel nextCounter = Counters[counterPosition + 1];
			SwapCounterIndexesInRules(counter, nextCounter);
		}

		/// <summary>
		/// Finds the enabled counters, other than BASIC_LINE ones, whose script stacks contain the
		/// operand "L&lt;index&gt;" for this count line. Each counter is listed once.
		/// </summary>
		internal List<IndividualCounterModel> GetDependantCounters(IndividualCountLineModel countlineModel)
		{
			if (countlineModel == null)
			{
				throw new ArgumentNullException("countlineModel", MethodBase.GetCurrentMethod().Name + " countlineModel can not be null");
			}
			List<IndividualCounterModel> dependants = new List<IndividualCounterModel>();
			List<CounterScriptOperand> searchOperands = new List<CounterScriptOperand>();
			searchOperands.Add(CounterScriptOperand.CreateOperandFromString("L" + countlineModel.Index));
			foreach (IndividualCounterModel counter in Counters)
			{
				if (counter.CounterType != AvailableCounterTypes.BASIC_LINE && counter.CounterType != AvailableCounterTypes.DISABLED)
				{
					List<CounterScriptStack> allStacks = counter.CounterScript.GetAllStacks();
					foreach (CounterScriptStack stack in allStacks)
					{
						foreach (CounterScriptOperand operand in searchOperands)
						{
							if (stack.ContainsOperand(operand) && !dependants.Contains(counter))
							{
								dependants.Add(counter);
							}
						}
					}
				}
			}
			return dependants;
		}

		/// <summary>
		/// A disabled counterModel has no dependants. Otherwise the result lists, once each, the
		/// other enabled counters whose stacks contain any of the search operands.
		/// </summary>
		internal List<IndividualCounterModel> GetDependantCounters(IndividualCounterModel counterModel, DepedancySearchType searchType)
		{
			if (counterModel == null)
			{
				throw new ArgumentNullException("counterModel", MethodBase.GetCurrentMethod().Name + " counterModel can not be null");
			}
			List<IndividualCounterModel> dependants = new List<IndividualCounterModel>();
			if (counterModel.CounterType != AvailableCounterTypes.DISABLED)
			{
				List<CounterScriptStack> allStacks = counterModel.CounterScript.GetAllStacks();
				List<CounterScriptOperand> searchOperands = new List<CounterScriptOperand>();
				if (searchType == DepedancySearchType.ALL)
				{
					if (counterModel.CounterType == AvailableCounterTypes.BASIC_LINE || counterModel.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
					{
						foreach (CounterScriptStack stack in allStacks)
						{
							searchOperands.AddRange(stack.GetAllOperands());
						}
					}
					searchOperands.Add(new CounterScriptOperand
					{
						OperandType = CounterScriptOperand.OP.C,
						OperandIndex = counterModel.CounterIndex
					});
				}
				else if (searchType == DepedancySearchType.C_TYPE_ONLY)
				{
					searchOperands.Add(new CounterScriptOperand
					{
						OperandType = CounterScriptOperand.OP.C,
						OperandIndex = counterModel.CounterIndex
					});
				}
				foreach (IndividualCounterModel counter in Counters)
				{
					if (!counter.Equals(counterModel) && counter.CounterType != AvailableCounterTypes.DISABLED)
					{
						List<CounterScriptStack> counterStacks = counter.CounterScript.GetAllStacks();
						foreach (CounterScriptStack counterStack in counterStacks)
						{
							foreach (CounterScriptOperand operand in searchOperands)
							{
								if (counterStack.ContainsOperand(operand) && !dependants.Contains(counter))
								{
									dependants.Add(counter);
								}
							}
						}
					}
				}
			}
			return dependants;
		}

		internal void ParseFlashEntries(IList<BlackfinFlashEntry> entries, string buildVersion)
		{
			if (entries == null)
			{
				throw new ArgumentNullException("entries", "Entries can not be null");
			}
			m_counters.Clear();
			if (!BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
			{
				return;
			}
			// check for mandatory flash entries
			if (entries.SelectMany((BlackfinFlashEntry entry) => RequiredFlashSettingIDs, (BlackfinFlashEntry entry, ushort required) => new { entry, required }).Where(c => c.entry.KeyID == c.required).Select(c => c.entry).ToList().Count != RequiredFlashSettingIDs.Count)
			{
				throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " error matching required flash settings");
			}
			// Counters are added in flash ID order, so list position follows the rule entry order.
			// The status bytes below depend on this order.
			for (ushort counterFlashId = (ushort)Flash_Countlines.FKE_COUNTER_RULE00; counterFlashId <= (ushort)Flash_Countlines.FKE_COUNTER_RULE31; counterFlashId = (ushort)(counterFlashId + 1))
			{
				BlackfinFlashEntry blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, counterFlashId);
				if (blackfinFlashEntry != null)
				{
					IndividualCounterModel individualCounterModel = ParseNewIndividualEntry(blackfinFlashEntry);
					if (individualCounterModel != null)
					{
						m_counters.Add(individualCounterModel);
					}
				}
			}
			// Byte i applies to the i-th counter added. The value-2 bit sets the relay output, and
			// a clear value-1 bit disables the counter even if its script parsed.
			List<byte> byteList = FlashEntryHelpers.getByteList(FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_Countlines.FKE_COUNTER_STATUS));
			for (ushort counterSlot = 0; counterSlot < byteList.Count; counterSlot = (ushort)(counterSlot + 1))
			{
				if ((byteList[counterSlot] & 2) == 2)
				{
					m_counters[counterSlot].RelayOutputEnabled = true;
				}
				else
				{
					m_counters[counterSlot].RelayOutputEnabled = false;
				}
				if ((byteList[counterSlot] & 1) != 1)
				{
					m_counters[counterSlot].CounterType = AvailableCounterTypes.DISABLED;
				}
			}
			if (GetTotalPersistantOperators() > 64)
			{
				throw new InvalidScriptStackException(MethodBase.GetCurrentMethod().Name + " Can not have more than 64 operators system wide");
			}
		}

		/// <summary>
		/// A blank entry becomes a disabled counter. Any other entry must have the form
		/// "name|script", split at its first '|'. A script that fails to parse becomes CORRUPT
		/// rather than being dropped, so the slot order is kept.
		/// </summary>
		private IndividualCounterModel ParseNewIndividualEntry(BlackfinFlashEntry entry)
		{
			if (entry == null)
			{
				throw new ArgumentNullException("entry", "CounterModel.ParseNewIndividualEntry Entry can not be null");
			}
			if (entry.Data == null)
			{
				throw new NullReferenceException("CounterModel.ParseNewIndividualEntry entry.Data can not be null");
			}
			string storedText = FlashEntryHelpers.getString(entry);
			if (string.IsNullOrEmpty(storedText) || string.IsNullOrWhiteSpace(storedText))
			{
				return new IndividualCounterModel(entry.KeyID)
				{
					CounterType = AvailableCounterTypes.DISABLED,
					RelayOutputEnabled = false
				};
			}
			int separatorIndex = storedText.IndexOf('|');
			if (-1 == separatorIndex)
			{
				throw new Exception("Can not find register name section");
			}
			string counterName = storedText.Substring(0, separatorIndex);
			string scriptText = storedText.Substring(separatorIndex + 1);
			IndividualCounterModel individualCounterModel = new IndividualCounterModel(entry.KeyID);
			try
			{
				individualCounterModel.CounterName = counterName;
				individualCounterModel.CounterScript.ResetScriptModel();
				individualCounterModel.CounterScript.ParseCounterScript(scriptText);
				bool matched = false;
				foreach (CounterModelRuleMapping ruleMapping in m_ruleMappings)
				{
					// Matching is done on the script as regenerated from the parsed model, not on
					// the stored text. The first template that matches sets the type, and no match
					// means CUSTOM.
					if (Regex.IsMatch(individualCounterModel.CounterScript.CreateCounterScriptString(), ruleMapping.RuleTemplate))
					{
						individualCounterModel.CounterType = ruleMapping.RuleType;
						matched = true;
						break;
					}
				}
				if (!matched)
				{
					individualCounterModel.CounterType = AvailableCounterTypes.CUSTOM;
				}
				return individualCounterModel;
			}
			catch (InvalidScriptStackException)
			{
				individualCounterModel.CounterType = AvailableCounterTypes.CORRUPT;
				return individualCounterModel;
			}
		}

		/// <summary>
		/// Writes one rule string per counter plus the status byte array. Disabled counters get an
		/// empty string and status 0. Enabled counters get status 1, with 2 added when the relay is
		/// on. The data is "name|script", or empty when the name is blank.
		/// </summary>
		internal List<BlackfinFlashEntry> CreateFlashEntries(string buildVersion)
		{
			List<BlackfinFlashEntry> entries = new List<BlackfinFlashEntry>();
			if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
			{
				byte[] counterStatus = new byte[32];
				int slot = 0;
				foreach (IndividualCounterModel counter in Counters)
				{
					string data = string.Empty;
					if (counter.CounterType != AvailableCounterTypes.DISABLED)
					{
						if (!string.IsNullOrEmpty(counter.CounterName) && !string.IsNullOrWhiteSpace(counter.CounterName) && counter.CounterScript != null)
						{
							data = counter.CounterName + "|" + counter.CounterScript.CreateCounterScriptString();
						}
						counterStatus[slot] = 1;
						if (counter.RelayOutputEnabled)
						{
							counterStatus[slot] |= 2;
						}
					}
					// CORRUPT counters are not written back, but they still use a slot, and their
					// status byte is set because they are not DISABLED.
					if (counter.CounterType != AvailableCounterTypes.CORRUPT)
					{
						BlackfinFlashEntry entry = FlashEntryCreation.CreateStringFlashEntry(counter.CounterFlashID, data);
						entries.Add(entry);
					}
					slot++;
				}
				BlackfinFlashEntry statusEntry = FlashEntryCreation.CreateByteArrayFlashEntry((ushort)Flash_Countlines.FKE_COUNTER_STATUS, counterStatus);
				entries.Add(statusEntry);
			}
			return entries;
		}
	}
}
