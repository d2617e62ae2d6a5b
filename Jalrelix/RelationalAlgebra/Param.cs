using System;
using Jalrelix;

namespace Jalrelix.RelationalAlgebra
{
    /// <summary>
    /// An expression that represents a parameter dependent with the ability to visit the AST
    /// </summary>
    [Serializable]
    public class Param : Expression
    {
        /// <summary>
        /// The name of the parameter
        /// </summary>
        private string m_name;

        /// <summary>
        /// Initializes a new instance of the <see cref="Param"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public Param(string name)
        {
            // Stored as given, with no null or empty check.
            m_name = name;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get { return m_name; } }

        /// <summary>
        /// Visits the specified expression visitor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="expressionVisitor">The expression visitor.</param>
        /// <returns></returns>
        public override T Visit<T>(ExpressionVisitor<T> expressionVisitor)
        {
            // Inside Param, this has the static type Param, so the visitor's overload is chosen by
            // that type.
            return expressionVisitor.Visit(this);
        }

        /// <summary>
        /// Converts to String
        /// </summary>
        /// <returns>In the format of '@NAME'</returns>
        public override string ToString()
        {
            // Char plus string concatenates as text, so a name of "id" gives "@id"; a null name
            // gives just "@".
            return '@' + m_name;
        }
    }
}
