using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// The result lists of a report's criteria joined as the criteria are: And keeps the items in
    /// both lists, Or the items in either; And binds before Or, and brackets group. A bracket still
    /// open at the end closes there (the reports add no closing bracket after their last
    /// criterion); a closing bracket without an open one, an empty bracket or a missing list is an
    /// error. No lists give an empty result.
    /// </summary>
    public class ListExpression<T>
    {
        private struct Token
        {
            public BraceTokenType Brace;
            public OperationType Operation;
            public List<T> Operand;
        }

        private readonly List<Token> tokens = new List<Token>();
        private int position;

        public void Add(ConditionSelectionGroup selectionGroup)
        {
            if (selectionGroup != ConditionSelectionGroup.None)
            {
                BraceTokenType brace = selectionGroup == ConditionSelectionGroup.Start ? BraceTokenType.OPEN_BRACE : BraceTokenType.CLOSED_BRACE;
                tokens.Add(new Token { Brace = brace, Operation = OperationType.UDEFINED });
            }
        }

        /// <summary>Or is a union; And (and None) an intersection.</summary>
        public void Add(LogicalOperator logicalOperator)
        {
            OperationType operation = logicalOperator == LogicalOperator.Or ? OperationType.UNION : OperationType.INTERSECTION;
            tokens.Add(new Token { Brace = BraceTokenType.UDEFINED, Operation = operation });
        }

        /// <summary>A criterion's result; null (no result) counts as an empty list.</summary>
        public void Add<TList>(TList operand) where TList : IEnumerable<T>
        {
            List<T> items = operand == null ? new List<T>() : operand.ToList();
            tokens.Add(new Token { Brace = BraceTokenType.UDEFINED, Operation = OperationType.UDEFINED, Operand = items });
        }

        public List<T> Evaluate2()
        {
            position = 0;
            if (tokens.Count == 0)
            {
                return new List<T>();
            }
            List<T> result = Evaluate(OperationType.UNION);
            if (position < tokens.Count)
            {
                throw new InvalidOperationException(string.Format("The condition expression is not well formed at item {0}.", position + 1));
            }
            return result;
        }

        /// <summary>Or joins And-terms; And joins operands (a list or a bracketed expression).</summary>
        private List<T> Evaluate(OperationType operation)
        {
            List<T> result = operation == OperationType.UNION ? Evaluate(OperationType.INTERSECTION) : Operand();
            while (position < tokens.Count && tokens[position].Operation == operation)
            {
                position++;
                List<T> next = operation == OperationType.UNION ? Evaluate(OperationType.INTERSECTION) : Operand();
                result = (operation == OperationType.UNION ? result.Union(next) : result.Intersect(next)).ToList();
            }
            return result;
        }

        private List<T> Operand()
        {
            if (position == tokens.Count)
            {
                throw new InvalidOperationException("The condition expression ends where a condition is expected.");
            }
            Token token = tokens[position++];
            if (token.Brace != BraceTokenType.OPEN_BRACE)
            {
                if (token.Operand == null)
                {
                    throw new InvalidOperationException(string.Format("The condition expression is not well formed at item {0}.", position));
                }
                return token.Operand;
            }
            List<T> inner = Evaluate(OperationType.UNION);
            if (position < tokens.Count && tokens[position].Brace == BraceTokenType.CLOSED_BRACE)
            {
                position++;
            }
            return inner;
        }
    }
}
