using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses;

namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    /// <summary>
    /// This class manages all of IFunctionShadow objects and acts as sort of a cache.
    /// The function cache is needed, because the same IFunctionShadow may be used in
    /// several FBlockMonitor windows and there is always maximum one instance of
    /// GDCFunction for any given IFunctionShadow.
    /// </summary>
    public class FunctionCache : IDisposable
    {
        /// <summary>
        /// Stores the IFunctionShadow objects. The key is calculated as follows:
        /// fblockID &lt;&lt; 20 | instID &lt;&lt; 12 | functionID
        /// </summary>
        private Dictionary<uint, GDCFunction> mDictionary = new Dictionary<uint, GDCFunction>();

        #region Construction/Destruction/Initialization

        public FunctionCache()
        {
        }

        public void Dispose()
        {
            // Every cached shadow is cleaned up before the entries are dropped, whether or not a
            // view still uses it.
            foreach (GDCFunction function in mDictionary.Values)
            {
                function.CleanupFunctionShadow();
            }
            mDictionary.Clear();
        }

        public void Reset()
        {
            // Unused functions are dropped first so that no new shadows are created for entries
            // that no view needs.
            RemoveUnusedFunctions();

            // Reset all functions that are currently in the dictionary.
            foreach (GDCFunction function in mDictionary.Values)
            {
                // Each remaining GDCFunction keeps its identity, so views holding it stay valid;
                // only its shadow is replaced with a freshly created one. CreateFunctionShadow may
                // return null here, for example when the shadow service is gone.
                function.SetFunctionShadow(CreateFunctionShadow(function.FBlockID, function.InstID, function.FunctionID));
            }
        }       
        #endregion
        /// <summary>
        /// Returns a function shadow from the cache specified by the given FBlockID, InstanceID and FunctionID.
        /// If it doesn't exist, a new object will be created and added to the cache.
        /// </summary>
        /// <param name="fblockID">FBlockID of the function to find</param>
        /// <param name="instID">Instance ID pf the function to find</param>
        /// <param name="functionID">Function ID of the function to find</param>
        /// <returns>Function shadow from the cache</returns>
        public GDCFunction GetFunction(uint fblockID, uint instID, uint functionID)
        {
            // Calculate the key for the next access in the dictionary
            uint key = MakeKey(fblockID, instID, functionID);

            // Return the existing function if available
            if (mDictionary.ContainsKey(key))
            {
                // Returning the cached instance ensures that all views share one GDCFunction per
                // key.
                return mDictionary[key];
            }

            // Create a new function and add it to cache
            IFunctionShadow shadow = CreateFunctionShadow(fblockID, instID, functionID);
            // A failed creation is not cached, so a later call for the same IDs tries again.
            if (shadow == null)
            {
                return null;
            }
            GDCFunction func = new GDCFunction(shadow);
            // The key was checked as absent above, so Add does not throw for a duplicate here.
            mDictionary.Add(key, func);

            return func;
        }

        /// <summary>
        /// Marks the function with the given identifiers for update.
        /// </summary>
        /// <param name="fblockID">FBlockID identifying the function to update</param>
        /// <param name="instID">Instance ID identifying the function to update</param>
        /// <param name="functionID">Function ID identifying the function to update</param>
        public void MarkForUpdate(uint fblockID, uint instID, uint functionID)
        {
            // Calculate the key for next access in the dictionary
            uint key = MakeKey(fblockID, instID, functionID);

            if (mDictionary.ContainsKey(key))
            {
                // Unknown IDs are ignored; this call never creates an entry.
                mDictionary[key].MarkForUpdate();
            }
        }

        /// <summary>
        /// Marks all functions in the cache for an update. If one function in the cache update
        /// its state all views containing this function will be updated.
        /// </summary>
        public void MarkForUpdate()
        {
            foreach (GDCFunction function in mDictionary.Values)
            {
                function.MarkForUpdate();
            }
        }

        /// <summary>
        /// Updates functions that are marked to be updated. All other views will be updated as well
        /// if one function changes its state.
        /// </summary>
        public void Update()
        {
            foreach (GDCFunction function in mDictionary.Values)
            {
                function.Update();
            }
        }

        /// <summary>
        /// Performes the supervise-command for all functions that have the supervised flag set.
        /// </summary>
        public void PerformeSupervise()
        {
            foreach (GDCFunction function in mDictionary.Values)
            {
                function.PerformeSupervise();
            }
        }

        /// <summary>
        /// Returns the number of functions in the cache that are supervised and are part of
        /// the FBlock with the given FBlockID and instance ID. 
        /// </summary>
        /// <remarks>
        /// This operation can be made with O(n) only, because the dictionary data structure is
        /// hashable only based on a key that is functionID dependent.
        /// </remarks>
        /// <param name="fblockID">FBlockID of the FBlock to inspect</param>
        /// <param name="instID">Instance ID of the FBlock to inspect</param>
        /// <returns>Number of supervised functions</returns>
        public int NumberOfSupervisedFunctions(uint fblockID, uint instID)
        {
            int num = 0;
            foreach (GDCFunction function in mDictionary.Values)
            {
                // The key cannot be searched by FBlock and instance alone, so every cached
                // function is scanned. The result is 0 when none match.
                if (function.FBlockID == fblockID && function.InstID == instID)
                {
                    if (function.Supervise)
                    {
                        ++num;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Updates the nested grid column properties of every function in the cache.
        /// </summary>
        public void Update_NestedGridColumnProperties()
        {
            foreach (GDCFunction function in mDictionary.Values)
            {
                function.Update_NestedGridColumnProperties();
            }
        }

        /// <summary>
        /// Builds the key for the function cache consisting of a combination of
        /// fblockID, instID and functionID.
        /// </summary>
        /// <param name="fblockID">FBlockID of the current function</param>
        /// <param name="instID">Instance ID of the current function</param>
        /// <param name="functionID">Function ID of the current function</param>
        /// <returns>Key that can be used to adress the cache</returns>
        private uint MakeKey(uint fblockID, uint instID, uint functionID)
        {
            // Fields overlap unless instID is below 256 and functionID is below 4096; otherwise
            // two different functions can map to the same key. Bits of fblockID above bit 11 are
            // shifted out of the 32-bit value. Example: fblockID 0x22, instID 1, functionID 0x400
            // gives 0x02201400.
            return (fblockID << 20 | instID << 12 | functionID);
        }

        private IFunctionShadow CreateFunctionShadow(uint fblockID, uint instID, uint functionID)
        {
            // Without a shadow service no shadow can be built, so callers receive null.
            if (Core.Instance.ShadowService == null)
            {
                return null;
            }

            IFBlockShadow fblockShadow = Core.Instance.ShadowService.CreateFBlockShadow(fblockID, instID);
            if (fblockShadow == null)
            {
                return null;
            }

            IFunctionShadow func = fblockShadow.CreateFunction(functionID);
            // The FBlock shadow is only needed to create the function shadow and is disposed right
            // away; the function shadow is what gets kept.
            fblockShadow.Dispose();
            return func;
        }

        /// <summary>
        /// Removes all functions from cache that are not used in any views currently opened.
        /// </summary>
        private void RemoveUnusedFunctions()
        {
            // Get all functions that are currently used in FBlockMonitor views
            IList<GDCFunction> functions = Core.Instance.GetFunctionsFromAllViews();

            List<uint> funcsToDelete = new List<uint>();

            // Iterate all functions, that are currently stored in the cache dictionary
            // and identify those that aren't used in any FBlockMonitor view currently oppened.
            // Remove them from the cache dictionary.
            foreach (GDCFunction cachedFunction in mDictionary.Values)
            {
                // Look whether this function is part of the function list.
                if (!functions.Contains(cachedFunction))
                {
                    // The key is rebuilt from the function's own IDs, which gives the same key it
                    // was stored under in GetFunction. Keys are collected first because the
                    // dictionary cannot be modified while its values are being enumerated.
                    funcsToDelete.Add(MakeKey(cachedFunction.FBlockID, cachedFunction.InstID, cachedFunction.FunctionID));
                }
            }

            // Remove and dispose all unused functions from the dictionary
            foreach (uint key in funcsToDelete)
            {
                // Each shadow is cleaned up before its entry is removed, because once the entry is
                // gone the cache can no longer reach it.
                mDictionary[key].CleanupFunctionShadow();
                mDictionary.Remove(key);
            }
        }
    }
}
