/*
 * Holds one counter script as a LIFO stack of operand and operator objects, built either by
 * pushing objects directly or by parsing a comma-separated, semicolon-terminated token string.
 * Queries walk the whole stack to count operators, collect operands by type in push order, or
 * change operand indices in place. CheckStack enforces per-type index limits and an operator cap,
 * then replays the tokens from first pushed to last through a small reduction grammar that folds
 * operands and operators into sub-expressions. CreateStackString and FriendlyString render the
 * tokens back in push order, and Equals compares two stacks element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PeopleCounterModel
{
    /// <summary>
    /// A machine instruction class.
    /// This class models a stack based instruction system for the people counter.
    /// It is a convenience for an engineer to construct a complex counting function
    /// that runs on the BLACKFIN processor.
    /// This uses characters to constuct the stack instruction (because they are
    /// easier to handle) and converts to character to precompiled opcodes for
    /// simple execution on the BLACKFIN processor.
    /// Uses a LIFO stack to push and pop machine instructions.
    /// </summary>
    internal class CounterScriptStack
    {
        /// <summary>
        /// Classifies elements during CheckStackStructure: NOT_SET marks an empty slot when fewer
        /// than three elements remain, and SUB_EXPRESSION marks an already-reduced group;
        /// CheckStackClasifyStackElement never returns SUB_EXPRESSION itself.
        /// </summary>
        internal enum StackCheckElementsType
        {
            NOT_SET = 0,
            OPERAND = 1,
            OPERATOR_BINARY = 2,
            OPERATOR_UNARY = 3,
            SUB_EXPRESSION = 4,
        }

        internal CounterScriptStack()
        {
        }

        /// <summary>
        /// ParseStackString pushes onto whatever the stack already holds, so call this first when a
        /// fresh script is to be parsed.
        /// </summary>
        internal void ResetStack()
        {
            m_scriptStack.Clear();
        }

        internal void PushOperator(CounterScriptOperator op)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", MethodBase.GetCurrentMethod().Name + " op can not be null");
            }

            m_scriptStack.Push(op);
        }

        internal void PushOperand(CounterScriptOperand op)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", MethodBase.GetCurrentMethod().Name + " op can not be null");
            }

            m_scriptStack.Push(op);
        }

        /// <summary>
        /// Removes the most recently pushed element; Stack.Pop throws InvalidOperationException
        /// when the stack is empty.
        /// </summary>
        internal void Pop()
        {
            m_scriptStack.Pop();
        }        

        internal int OperatorCount()
        {
            int ret = 0;
            foreach (object o in m_scriptStack)
            {
                if (o is CounterScriptOperator)
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Matches by reference identity rather than Equals, so opType must be the very instance
        /// stored in the operator, such as the static CounterScriptOperatorType.OP_THEN.
        /// </summary>
        internal int OperatorTypeCount(CounterScriptOperatorType opType)
        {
            if (opType == null)
            {
                throw new ArgumentNullException("opType", MethodBase.GetCurrentMethod().Name + " opType can not be null");
            }

            int ret = 0;
            foreach (object o in m_scriptStack)
            {
                if (o is CounterScriptOperator && (object)(o as CounterScriptOperator).Operator == (object)opType)
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Concatenates operands grouped by type in the order C, E, G, L, each group in push order;
        /// only these four operand types are collected.
        /// </summary>
        internal List<CounterScriptOperand> GetAllOperands()
        {
            List<CounterScriptOperand> ret = new List<CounterScriptOperand>();
            ret.AddRange(GetOperandsByType(CounterScriptOperand.OP.C));
            ret.AddRange(GetOperandsByType(CounterScriptOperand.OP.E));
            ret.AddRange(GetOperandsByType(CounterScriptOperand.OP.G));
            ret.AddRange(GetOperandsByType(CounterScriptOperand.OP.L));
            return ret;
        }

        /// <summary>
        /// Enumerating a Stack&lt;T&gt; yields the most recent push first, so matches are collected
        /// top-down and then reversed into push order; for pushes L3, C1, L5 and type L the result
        /// is L3, L5.
        /// </summary>
        internal List<CounterScriptOperand> GetOperandsByType(CounterScriptOperand.OP opType)
        {
            List<CounterScriptOperand> ret = new List<CounterScriptOperand>();
            foreach (object o in m_scriptStack)
            {
                if (o is CounterScriptOperand)
                {
                    CounterScriptOperand cso = o as CounterScriptOperand;
                    if (cso.OperandType == opType)
                    {
                        ret.Add(cso);
                    }
                }
            }
            ret.Reverse();
            return ret;
        }

        /// <summary>
        /// Uses the argument's Equals against each stored operand and stops at the first match.
        /// </summary>
        internal bool ContainsOperand(CounterScriptOperand op)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", MethodBase.GetCurrentMethod().Name + " op can not be null");
            }

            foreach (object o in m_scriptStack)
            {
                if (o is CounterScriptOperand)
                {
                    CounterScriptOperand cso = o as CounterScriptOperand;
                    if (op.Equals(cso))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the index on every stored operand that equals op, not just the first one found.
        /// </summary>
        internal void ChangeOperandIndex(CounterScriptOperand op, int newIndex)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", MethodBase.GetCurrentMethod().Name + " op can not be null");
            }

            foreach (object o in m_scriptStack)
            {
                if (o is CounterScriptOperand)
                {
                    CounterScriptOperand cso = o as CounterScriptOperand;
                    if (op.Equals(cso))
                    {
                        cso.OperandIndex = newIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Elements come back top-first, the most recently pushed at index 0, which is the reverse
        /// of script order.
        /// </summary>
        internal object[] GetStackContents()
        {
            return m_scriptStack.ToArray();
        }

        /// <summary>
        /// Sum of THEN, ONE_SHOT and LATCH operators; the counter parsers compare the model-wide
        /// total of this against a limit of 64.
        /// </summary>
        internal int TotalPersistantStateOperatorCount()
        {
            return OperatorTypeCount(CounterScriptOperatorType.OP_THEN) + OperatorTypeCount(CounterScriptOperatorType.OP_ONE_SHOT) + OperatorTypeCount(CounterScriptOperatorType.OP_LATCH);
        }

        internal int OperandCount()
        {
            int ret = 0;
            foreach (object o in m_scriptStack)
            {
                if (o is CounterScriptOperand)
                {
                    ret++;
                }
            }
            return ret;
        }

        // Very conveniant not to worry about single character string with regex ops
        private static readonly string SINGLE_STACK_REGEX_MATCH = @"(?:L(?:[0-9])+,|E(?:[0-9])+,|C(?:[0-9])+,|G,|A,|&,|\|,|\!,|\*,|\-,|T,|H,|S,)*(?:L(?:[0-9])+|E(?:[0-9])+|C(?:[0-9])+|G|A|&|\||\!|\*|\-|T|H|S);";

        /// <summary>
        /// Parses a script such as "L0,L1,&amp;;" by stripping the trailing ';', splitting on ','
        /// into "L0", "L1", "&amp;" and pushing each token in that order, so the last token ends on
        /// top. The regex describes tokens of L, E or C followed by digits, or one of the single
        /// characters G, A, &amp;, |, !, *, -, T, H, S, separated by commas and closed by ';'.
        /// </summary>
        internal void ParseStackString(String script)
        {
            if (string.IsNullOrEmpty(script))
            {
                throw new ArgumentException(MethodBase.GetCurrentMethod().Name + " script can not be null or empty", "script");
            }

            if (string.IsNullOrWhiteSpace(script))
            {
                throw new ArgumentException(MethodBase.GetCurrentMethod().Name + " script can not be null or whitespace", "script");
            }

            // Scripts longer than 55 characters are rejected before any token is pushed.
            if (script.Length > 55)
            {
                throw new InvalidScriptStackException(MethodBase.GetCurrentMethod().Name + "Script too long");
            }

            if (!Regex.IsMatch(script, SINGLE_STACK_REGEX_MATCH))
            {
                throw new InvalidScriptStackException(MethodBase.GetCurrentMethod().Name + " Invalid script format");
            }

            string[] elements = script.TrimEnd(';').Split(',');
            foreach (string element in elements)
            {
                CounterScriptOperand op = null;
                CounterScriptOperator opr = null;

                // Each token is tried as an operand first, so a token accepted by both factories
                // is pushed as an operand.
                op = CounterScriptOperand.CreateOperandFromString(element);
                opr = CounterScriptOperator.CreateOperatorFromString(element);

                if (op != null)
                {
                    m_scriptStack.Push(op);
                }
                else if (opr != null)
                {
                    m_scriptStack.Push(opr);
                }
                else
                {
                    // On an unknown token the whole stack is cleared, including anything pushed
                    // before this call, before throwing.
                    m_scriptStack.Clear();
                    throw new InvalidScriptStackException(MethodBase.GetCurrentMethod().Name + " Invalid script");
                }
            }
            // Limits and structure are checked only after every token is pushed; a failure again
            // clears the whole stack.
            if (!CheckStack())
            {
                m_scriptStack.Clear();
                throw new InvalidScriptStackException(MethodBase.GetCurrentMethod().Name + " Invalid script stack");
            }
        }

        /// <summary>
        /// Returns false for an empty stack, an E index above 9, an L index above 15, a C index
        /// above 31 or more than 16 operators, and otherwise defers to the structural check.
        /// </summary>
        internal bool CheckStack()
        {
            // Check that the stack is at least one high
            if (m_scriptStack.Count < 1)
            {
                return false;
            }

            // Get all the operands
            List<CounterScriptOperand> allOperands = GetAllOperands();
            foreach (CounterScriptOperand op in allOperands)
            {
                if (op.OperandType == CounterScriptOperand.OP.E)
                {
                    if (op.OperandIndex > 9)
                    {
                        return false;
                    }
                }
                if (op.OperandType == CounterScriptOperand.OP.L)
                {
                    if (op.OperandIndex > 15)
                    {
                        return false;
                    }
                }
                if (op.OperandType == CounterScriptOperand.OP.C)
                {
                    if (op.OperandIndex > 31)
                    {
                        return false;
                    }
                }
            }

            int operatorCount = OperatorCount();

            if (operatorCount > 16)
            {
                return false;
            }
            return CheckStackStructure(m_scriptStack.ToArray());
        }

        /// <summary>
        /// ToArray lists elements top-first, so pushing them into stackCopy reverses them and puts
        /// the first script token on top; popping then replays the script in written order. Up to
        /// three leading elements are classified, with NOT_SET filling missing slots, and handed to
        /// the reduction.
        /// </summary>
        private bool CheckStackStructure(object[] stack)
        {
            if (stack == null)
            {
                throw new ArgumentNullException("stack", MethodBase.GetCurrentMethod().Name + " stack can not be null");
            }

            if (stack.Count() == 0)
            {
                return false;
            }

            Stack<object> stackCopy = new Stack<object>();
            StackCheckElementsType element1;
            StackCheckElementsType element2;
            StackCheckElementsType element3;

            foreach (object obj in stack)
            {
                stackCopy.Push(obj);
            }
            element1 = StackCheckElementsType.NOT_SET;
            element2 = StackCheckElementsType.NOT_SET;
            element3 = StackCheckElementsType.NOT_SET;
            if (stackCopy.Count == 1)
            {
                element1 = CheckStackClasifyStackElement(stackCopy.Pop());
            }
            else if (stackCopy.Count == 2)
            {
                element1 = CheckStackClasifyStackElement(stackCopy.Pop());
                element2 = CheckStackClasifyStackElement(stackCopy.Pop());
            }
            else if (stackCopy.Count > 2)
            {
                element1 = CheckStackClasifyStackElement(stackCopy.Pop());
                element2 = CheckStackClasifyStackElement(stackCopy.Pop());
                element3 = CheckStackClasifyStackElement(stackCopy.Pop());
            }

            return CheckStackSubExpressions(stackCopy, element1, element2, element3);
        }

        /// <summary>
        /// Operands map to OPERAND; an operator is OPERATOR_BINARY when its type is BINARY and
        /// OPERATOR_UNARY for every other operator type; any other object is NOT_SET.
        /// </summary>
        private StackCheckElementsType CheckStackClasifyStackElement(object element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", MethodBase.GetCurrentMethod().Name + " element can not be null");
            }

            if (element is CounterScriptOperand)
            {
                return StackCheckElementsType.OPERAND;
            }
            if (element is CounterScriptOperator)
            {
                if ((element as CounterScriptOperator).Operator.OperatorType == CounterScriptOperatorType.OPType.BINARY)
                {
                    return StackCheckElementsType.OPERATOR_BINARY;
                }
                else
                {
                    return StackCheckElementsType.OPERATOR_UNARY;
                }
            }
            return StackCheckElementsType.NOT_SET;
        }

        /// <summary>
        /// Continues the reduction: lastElement1 is the reduced left side and lastElement2 an
        /// element carried over unconsumed. With nothing left the script is valid only if nothing
        /// is carried or the carried element is a unary operator. Otherwise one new element is
        /// popped when one is carried, or up to two when none is, leaving unfilled slots NOT_SET.
        /// </summary>
        private bool CheckStackExtractAndRecurse(Stack<object> restOfStack, StackCheckElementsType lastElement1, StackCheckElementsType lastElement2)
        {
            if (restOfStack.Count == 0)
            {
                return lastElement2 == StackCheckElementsType.NOT_SET || lastElement2 == StackCheckElementsType.OPERATOR_UNARY;
            }
            else
            {
                // Other wise we're still not empty...
                StackCheckElementsType element2 = StackCheckElementsType.NOT_SET;
                StackCheckElementsType element3 = StackCheckElementsType.NOT_SET;

                if (lastElement2 == StackCheckElementsType.NOT_SET)
                {
                    if (restOfStack.Count == 1)
                    {
                        element2 = CheckStackClasifyStackElement(restOfStack.Pop());
                    }
                    else
                    {
                        element2 = CheckStackClasifyStackElement(restOfStack.Pop());
                        element3 = CheckStackClasifyStackElement(restOfStack.Pop());
                    }
                }
                else
                {
                    element2 = lastElement2;
                    element3 = CheckStackClasifyStackElement(restOfStack.Pop());
                }
                return CheckStackSubExpressions(restOfStack, lastElement1, element2, element3);
            }
        }

        /// <summary>
        /// Applies one reduction rule to the three leading elements and recurses on the rest; a
        /// combination matching no rule returns false. Example with operand, operand, binary,
        /// operand, binary: the first three fold into SUB_EXPRESSION, the next pass sees
        /// SUB_EXPRESSION, OPERAND, BINARY and folds again, and the stack is then empty with
        /// nothing carried, so the result is true. Two operands without an operator match no rule
        /// and fail.
        /// </summary>
        private bool CheckStackSubExpressions(Stack<object> restOfStack, StackCheckElementsType element1, StackCheckElementsType element2, StackCheckElementsType element3)
        {
            // operand => sub 
            if ((element1 == StackCheckElementsType.OPERAND) && (element2 == StackCheckElementsType.NOT_SET) && (element3 == StackCheckElementsType.NOT_SET))
            {
                return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, StackCheckElementsType.NOT_SET);
            }
            // operand/sub_expr operator => sub
            else if ((element1 == StackCheckElementsType.OPERAND || element1 == StackCheckElementsType.SUB_EXPRESSION) && (element2 == StackCheckElementsType.OPERATOR_UNARY))
            {
                // A unary operator uses only two slots, so element3 is still unconsumed and is
                // carried forward as the next element2.
                return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, element3);
            }
            // operand/sub_expr operand/sub_expr operator => sub
            else if ((element1 == StackCheckElementsType.OPERAND || element1 == StackCheckElementsType.SUB_EXPRESSION) && (element2 == StackCheckElementsType.OPERAND || element2 == StackCheckElementsType.SUB_EXPRESSION) && (element3 == StackCheckElementsType.OPERATOR_BINARY))
            {
                return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, StackCheckElementsType.NOT_SET);
            }
            else if (element1 == StackCheckElementsType.SUB_EXPRESSION)
            {
                // sub operand => sub
                if (element2 == StackCheckElementsType.OPERAND && element3 == StackCheckElementsType.NOT_SET)
                {
                    return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, StackCheckElementsType.NOT_SET);
                }
                // sub operand/sub_expr operator => sub
                else if ((element2 == StackCheckElementsType.OPERAND || element2 == StackCheckElementsType.SUB_EXPRESSION) && element3 == StackCheckElementsType.OPERATOR_UNARY)
                {
                    // The operand and its unary operator form a second sub-expression carried as
                    // element2, so a following binary operator can combine it with the left side;
                    // if the script ends here the carried SUB_EXPRESSION makes the check fail.
                    return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, StackCheckElementsType.SUB_EXPRESSION);
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes elements in push order using each element's ToString, comma-separated and
        /// terminated by ';'; an empty stack gives an empty string rather than ";".
        /// </summary>
        internal String CreateStackString()
        {
            String ret = String.Empty;
            if (m_scriptStack.Count > 0)
            {
                object[] allScriptStackContents = m_scriptStack.ToArray().Reverse().ToArray();
                foreach (object o in allScriptStackContents)
                {
                    // Opcodes are delimited by a ',' and the script is terminated with a ';'
                    ret += o.ToString() + ",";
                }
                ret = ret.TrimEnd(',');
                ret += ";";
            }
            return ret;
        }

        /// <summary>
        /// Joins friendly text in push order; operands always contribute text but among operators
        /// only MINUS does, so other operators leave empty entries between commas, while trailing
        /// empty entries vanish because TrimEnd strips every trailing comma.
        /// </summary>
        internal String FriendlyString()
        {
            String ret = String.Empty;
            if (m_scriptStack.Count > 0)
            {
                object[] allScriptStackContents = m_scriptStack.ToArray().Reverse().ToArray();
                foreach (object o in allScriptStackContents)
                {
                    if (o is CounterScriptOperand)
                    {
                        CounterScriptOperand op = o as CounterScriptOperand;
                        ret += op.FriendlyString();
                    }
                    if (o is CounterScriptOperator)
                    {
                        CounterScriptOperator op = o as CounterScriptOperator;
                        if (op.Operator.Operator == CounterScriptOperatorType.OP.MINUS)
                        {
                            ret += op.FriendlyString();
                        }
                    }
                    ret += ",";
                }
                ret = ret.TrimEnd(',');
            }
            return ret;
        }

        /// <summary>
        /// Stacks are equal when they have the same count and every element compares equal position
        /// by position, so the same elements in a different order are not equal.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            CounterScriptStack otherStack = obj as CounterScriptStack;
            if (otherStack == null)
            {
                return false;
            }

            if (m_scriptStack.Count != otherStack.m_scriptStack.Count)
            {
                return false;
            }

            object[] myStack = m_scriptStack.ToArray();
            object[] yourStack = otherStack.m_scriptStack.ToArray();

            for (int i = 0; i < m_scriptStack.Count; i++)
            {
                if (!myStack[i].Equals(yourStack[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// XOR of element hashes ignores order, so equal stacks get equal hashes as long as element
        /// hashes follow their Equals; an empty stack hashes to 0 and an element appearing twice
        /// cancels out.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            foreach (object element in m_scriptStack)
            {
                hashCode = hashCode ^ element.GetHashCode();
            }
            return hashCode;
        }

        /// <summary>
        /// Holds CounterScriptOperand and CounterScriptOperator objects; the top is the most
        /// recently pushed, so script order is the reverse of enumeration order.
        /// </summary>
        private readonly Stack<Object> m_scriptStack = new Stack<Object>();
    }
}
