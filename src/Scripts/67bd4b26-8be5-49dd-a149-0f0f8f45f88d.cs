using System.Collections.Generic;

namespace Kitty.Command
{
    /// <summary>
    /// <para>
    /// An interface to a manager that can run groups of commands concurrently.
    /// </para>
    /// </summary>
    public interface IGlobalCommandManager
    {
        /// <summary>
        /// <para>
        /// Register a command set to be run at the scripted in point. If this command set is registered
        /// before <c>RunCommandSet</c> is called, the commands will be sourced from that, rather than
        /// the one passed to the function.
        /// </para>
        /// </summary>
        void RegisterCommandSet(string category, Kitty.DataModel.CommandSetScriptableObject data);

        /// <summary>
        /// <para>
        /// Begins execution of a set of commands. This set will be tracked with the given uniqueId.
        /// Either this overload or the overload taking a category and command set ID is sufficient
        /// to start running a command set.
        /// The returned indicates whether the set ID was successfully parsed. It does not return whether
        /// all of the commands in the set are known, nor does it return the result of any command.
        /// (No command results are returned on any command set, or on any command individually.)
        /// </para>
        /// </summary>
        /// <param name="commandSet">A list of commands to be executed.</param>
        /// <param name="uniqueId">A unique ID for this set of commands.</param>
        /// <param name="complete">Optional callback for when execution has completed, or
        /// immediately if attempting to execute this set fails.</param>
        /// <returns>`true` if execution succeeded, `false` on failure.</returns>
        bool RunCommandSet(List<System.Object> commandSet, string uniqueId, System.Action<bool> complete = null);

        /// <summary>
        /// <para>
        /// Begins execution of a set of commands. This set will be tracked with the given
        /// category and command set ID. Either this overload or the overload taking an arbitrary ID
        /// and a command set is sufficient to start running a command set.
        /// </para>
        /// </summary>
        /// <param name="category">The category to search.</param>
        /// <param name="commandSetId">The ID of the command set in the category.</param>
        /// <param name="complete">Optional callback for when execution has completed, or
        /// immediately if attempting to execute this set fails.</param>
        /// <returns>`true` if execution succeeded, `false` on failure.</returns>
        bool RunCommandSet(string category, string commandSetId, System.Action<bool> complete = null);

        /// <summary>
        /// <para>
        /// Attempt to fetch a list of commands in a predefined command set.
        /// </para>
        /// </summary>
        /// <param name="category">The category to search.</param>
        /// <param name="commandSetId">The ID of the command set in the category.</param>
        /// <returns>The command set, or null if the category or set ID are invalid.</returns>
        List<System.Object> GetCommandSet(string category, string commandSetId);
    }
}
