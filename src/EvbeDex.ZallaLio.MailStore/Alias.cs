/*
 * Represents a named mail alias whose member addresses are stored as an AliasDataSet at aliasPath
 * and read and written through DataManager. Load reads the addresses from storage once, Save
 * rewrites the stored name and address rows from memory under a lock, and the static Create writes
 * a new dataset to a directory and returns an Alias for it. Hash keys are the upper-cased name, so
 * two names that differ only in letter case map to the same key.
 */
using System;
using System.Collections;
using EvbeDex.ZallaLio.MailStore.DataSets;
using System.IO;

namespace EvbeDex.ZallaLio.MailStore
{
    public class Alias
    {
        String name = "";
        String aliasPath = "";
        ArrayList aliasList = new ArrayList();
        /// <summary>
        /// Becomes true after the first Load, so later calls to Load do not read storage again.
        /// </summary>
        bool isLoaded = false;
        private object aliasLockObj = new object();

        public bool IsLoaded
        {
            get { return isLoaded; }
        }
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// The getter returns a shallow copy, so adding to or removing from the returned list
        /// leaves the alias unchanged. The setter stores the given list itself, so later changes
        /// the caller makes to that list show up here.
        /// </summary>
        public ArrayList AliasList
        {
            get
            {
                return (ArrayList)aliasList.Clone();
            }
            set
            {
                aliasList = value;
            }
        }

        public Alias(String name, String aliasPath)
        {
            this.name = name;
            this.aliasPath = aliasPath;
            isLoaded = false;
        }

        /// <summary>
        /// Addresses are appended to whatever aliasList already holds, for example a list set
        /// through AliasList before the first Load. Changes made to storage after that first load
        /// are not picked up.
        /// </summary>
        public void Load()
        {
            if(!isLoaded)
            {
                AliasDataSet ds = DataManager.GetAliasDataSet(aliasPath);
                foreach(AliasDataSet.AddressRow row in ds.Address.Rows)
                    aliasList.Add(row.address);
            }
            isLoaded = true;
        }

        public string GetHashKey()
        {
            return name.ToUpper();
        }
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Both tables are cleared and refilled, so storage ends up with one config row for the
        /// current name and one address row per list entry.
        /// </summary>
        public void Save()
        {
            lock(aliasLockObj)
            {
                AliasDataSet ds = DataManager.GetAliasDataSet(aliasPath);

                ds.AliasConfig.Clear();
                AliasDataSet.AliasConfigRow configRow = ds.AliasConfig.NewAliasConfigRow();
                configRow.name = name;
                ds.AliasConfig.AddAliasConfigRow(configRow);

                ds.Address.Clear();

                AliasDataSet.AddressRow row;
                foreach (String username in aliasList)
                {
                    row = ds.Address.NewAddressRow();
                    row.address = username;
                    ds.Address.AddAddressRow(row);
                }

                DataManager.Save(ds, aliasPath);
            }
        }
        public static string GetHashKey(String name)
        {
            return name.ToUpper();
        }

        /// <summary>
        /// Returns false on any exception, leaving alias null. On success the new Alias has not
        /// been loaded, so a later Load reads back the addresses just written.
        /// </summary>
        public static bool Create(String directory, String name, ArrayList aliasList, out Alias alias)
        {
            alias = null;
            try
            {
                if (! Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                AliasDataSet ds = new AliasDataSet();
                AliasDataSet.AliasConfigRow configRow = ds.AliasConfig.NewAliasConfigRow();
                configRow.name = name;
                ds.AliasConfig.AddAliasConfigRow(configRow);

                AliasDataSet.AddressRow row;
                foreach (String username in aliasList)
                {
                    row = ds.Address.NewAddressRow();
                    row.address = username;
                    ds.Address.AddAddressRow(row);
                }

                DataManager.Save(ds, directory);

                alias = new Alias(name, directory);
            }
            catch
            {
                return false;            
            }
            
            return true;
        }

    }
}
