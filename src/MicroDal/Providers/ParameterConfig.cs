namespace MicroDal.Providers
{
    using System;
    using System.Data;

    /// <summary>
    /// Used with DbResource extension OutputParameters
    /// </summary>
    public class ParameterConfig
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name for the parameter</param>
        /// <param name="direction">The direction for the parameter Input, Output, InputOutput</param>
        public ParameterConfig(String name, ParameterDirection direction = ParameterDirection.Input)
        {
            // The name is stored as given; no prefix is added here.
            Name = name;
            Direction = direction;
        }

        /// <summary>
        /// Implicit cast from string to ParameterConfig, allows for defining OutputParameters by using strings. Slightly less prone to error than raw strings
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static implicit operator ParameterConfig(String name)
        {
            // A string always converts to an Input parameter. Output or InputOutput parameters
            // need the constructor with a direction.
            return new ParameterConfig(name, ParameterDirection.Input);
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Direction
        /// </summary>
        public ParameterDirection Direction { get; set; }
    }
}
