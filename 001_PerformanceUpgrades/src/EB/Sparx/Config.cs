using System;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// What the Hub is started with: where the game's server is and which of the game's
    /// subsystems to create (in this order, after the library's own managers).
    /// </summary>
    public class Config
    {
        /// <summary>Base URL of the server's API, from the game's settings.</summary>
        public string ApiUrl;

        /// <summary>SubSystem types with a parameterless constructor.</summary>
        public List<Type> SubSystems = new List<Type>();

        /// <summary>While connected and idle, the Hub asks the server for its pushes this often.</summary>
        public float AsyncPollSeconds = 1f;
    }
}
