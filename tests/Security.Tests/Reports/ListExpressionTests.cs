/*
 * Checks how ListExpression joins lists of results. Evaluate turns a space-separated expression
 * into brackets, operators and lists, then calls Evaluate2. The theories give expected joined
 * results and expressions that must throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.Report;
using Xunit;

namespace Security.Tests.Reports
{
    /// <summary>The rules by which the reports join their criteria's results.</summary>
    public class ListExpressionTests
    {
        /// <summary>Words: "(" ")" And Or, a list as "1,2", "-" for a criterion with no result.</summary>
        private static List<int> Evaluate(string expression)
        {
            var list = new ListExpression<int>();
            foreach (string word in expression.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (word == "(" || word == ")")
                {
                    list.Add(word == "(" ? ConditionSelectionGroup.Start : ConditionSelectionGroup.End);
                }
                else if (char.IsLetter(word[0]) && Enum.TryParse(word, out LogicalOperator logicalOperator))
                {
                    list.Add(logicalOperator);
                }
                else
                {
                    // A "-" adds a null list, standing for a criterion with no result.
                    list.Add(word == "-" ? null : word.Split(',').Select(int.Parse).ToList());
                }
            }
            return list.Evaluate2();
        }

        /// <summary>
        /// Traces: 1,2 And ( 2,3 Or 1 gives {1,2} intersect {1,2,3} = {1,2}, with the bracket left
        /// open. None joins like And, so {1,2} and {2,3} give 2. A null list Or 5 gives 5, and no
        /// words give an empty result.
        /// </summary>
        [Theory]
        [InlineData("1,2 And ( 2,3 Or 1", "1,2")]
        [InlineData("1,2 None 2,3", "2")]
        [InlineData("- Or 5", "5")]
        [InlineData("", "")]
        public void AndBindsBeforeOrAndBracketsGroup(string expression, string expected)
        {
            Assert.Equal(expected.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse), Evaluate(expression).OrderBy(i => i));
        }

        /// <summary>
        /// A closing bracket with nothing open, or an operator with no list after it, throws
        /// InvalidOperationException.
        /// </summary>
        [Theory]
        [InlineData(") 1,2")]
        [InlineData("1,2 ) Or 3")]
        [InlineData("1,2 And")]
        public void MalformedExpressionsAreRefused(string expression)
        {
            Assert.Throws<InvalidOperationException>(() => Evaluate(expression));
        }
    }
}
