/*
 * Keeps tunable values for each entity, keyed by entity name, as a set of additive stat boosts
 * keyed by stat list type plus string settings grouped by component ID. Entries come from an XML
 * reader, from CSV rows grouped by the column their first non-empty cell sits in, or from the
 * loaded BaseEntity objects themselves. The XML and CSV readers register an entity through
 * AddEntity, while FixFileErrors writes into aEntitySettings directly. SerializeGameSettings
 * writes the entries back as indented CSV rows in the layout ReadEntityFromCSV splits apart.
 * Calling FixFileErrors after a read fills in whatever the file left out without overwriting what
 * was read, and GetAlternateEntitySetting looks an entry up afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// Holds all possible directly manual modifyable settings in a seperate format
/// </summary>
public class GameSettingsContainer
{
    /// <summary>
    /// Entity name to its settings. A later read of the same name replaces the whole entry, while
    /// FixFileErrors only adds missing values to an existing one.
    /// </summary>
    public Dictionary<string, EntityBaseSettings> aEntitySettings = new Dictionary<string, EntityBaseSettings>();

    /// <summary>
    /// A value type holding two dictionary references. Copying the struct, as FixFileErrors and
    /// GetAlternateEntitySetting do, copies only the references, so edits to either dictionary show
    /// up in the stored entry. Its default value has both fields null.
    /// </summary>
    public struct EntityBaseSettings
    {
        /// <summary>
        /// One boost per stat list type, so a second boost of the same type replaces the first
        /// rather than stacking with it.
        /// </summary>
        public Dictionary<System.Type, GenericStatboost> oStatboostCollection;
        /// <summary>
        /// Component ID to that component's name-to-string settings. In the XML, CSV and
        /// tagged-field paths the key equals the data object's sUniqueComponentID.
        /// </summary>
        public Dictionary<string, EntitySettingsDataObject> oComponentSettings;
    }

    public GameSettingsContainer()
    {
    }

    /// <summary>
    /// Stores both dictionaries by reference, so a caller must not reuse them for another entity. A
    /// duplicate name only logs a warning. The indexer then replaces the earlier entry in full,
    /// stats and settings alike, rather than merging the two.
    /// </summary>
    protected void AddEntity(string entityname, Dictionary<Type, GenericStatboost> StatboostCollection, Dictionary<string, EntitySettingsDataObject> ComponentSettings)
    {
        EntityBaseSettings settings = new EntityBaseSettings();
        settings.oComponentSettings = ComponentSettings;
        settings.oStatboostCollection = StatboostCollection;
        if (aEntitySettings.Keys.Contains<string>(entityname))
        {
            Debug.LogWarning("Gamesettings allready contains " + entityname + ". Previous settings will be overridden");
        }
        // The indexer both adds and overwrites, so a duplicate name never throws here.
        aEntitySettings[entityname] = settings;
    }

    /// <summary>
    /// Reads one entity and registers it through AddEntity only after the reader is exhausted. The
    /// outer loop runs to the end of the stream, so every Stats and Settings block after the entity
    /// name is merged into this one entity. A later stat list of the same type replaces an earlier
    /// one, and a later component element replaces an earlier one with the same name.
    /// </summary>
    public void ReadEntityFromXML(XmlReader reader)
    {
        // Both dictionaries start empty and are handed to AddEntity as they are, so an entity with
        // neither block is still registered with empty collections.
        Dictionary<Type, GenericStatboost> statboosts = new Dictionary<Type, GenericStatboost>();
        Dictionary<string, EntitySettingsDataObject> settings = new Dictionary<string, EntitySettingsDataObject>();
        // The name of the third node read becomes the entity name. Whitespace and declaration
        // nodes count here if the reader reports them, so the layout of the document's start
        // decides which node that is.
        reader.Read();
        reader.Read();
        reader.Read();
        string entityname = reader.Name;
        // Set when a block's closing tag is reached. Each block resets it on entry, because the
        // previous block leaves it true and would otherwise stop the next inner loop at once.
        bool blockEnded = false;
        while (reader.Read())
        {
            // Dispatches on the node name alone, so a Stats or Settings start tag opens its block.
            // The matching end tags are consumed by the inner loops and are not seen here.
            switch (reader.Name)
            {
                case ("Stats"):
                    {
                        blockEnded = false;
                        // The inner loop ends on the next node named "Stats", which is the closing
                        // tag of the block; a stat element with that name would also end it early.
                        // Only start tags are read as stat elements, so whitespace and a stat
                        // element's own closing tag are passed over.
                        while (!blockEnded && reader.Read())
                        {
                            switch (reader.NodeType == XmlNodeType.Element || reader.Name == "Stats" ? reader.Name : string.Empty)
                            {
                                case ("EntityStatList"):
                                    {
                                        // Each stat element becomes an additive boost. Every
                                        // attribute named in the initializer must be present,
                                        // since float.Parse throws on a null string. The invariant
                                        // culture makes a value such as "1.5" read the same on any
                                        // system locale.
                                        statboosts[typeof(EntityStatList)] = new GenericStatboost<EntityStatList>(EStatboostType.type_Additive, new EntityStatList()
                                        {
                                            MovementSpeed = float.Parse(reader.GetAttribute("fMovementSpeed"), CultureInfo.InvariantCulture),
                                            VisionRange = float.Parse(reader.GetAttribute("fVisionRange"), CultureInfo.InvariantCulture),
                                        });
                                        break;
                                    }
                                case ("DefenseStatList"):
                                    {
                                        statboosts[typeof(DefenseStatList)] = new GenericStatboost<DefenseStatList>(EStatboostType.type_Additive, new DefenseStatList()
                                        {
                                            Armor = float.Parse(reader.GetAttribute("fArmor"), CultureInfo.InvariantCulture),
                                            MaxHealth = float.Parse(reader.GetAttribute("fMaxHealth"), CultureInfo.InvariantCulture),
                                            HealthRegen = float.Parse(reader.GetAttribute("fHealthRegen"), CultureInfo.InvariantCulture)
                                        });
                                        break;
                                    }
                                case ("AttackStatList"):
                                    {
                                        statboosts[typeof(AttackStatList)] = new GenericStatboost<AttackStatList>(EStatboostType.type_Additive, new AttackStatList()
                                        {
                                            Range = float.Parse(reader.GetAttribute("fRange"), CultureInfo.InvariantCulture),
                                            Speed = float.Parse(reader.GetAttribute("fSpeed"), CultureInfo.InvariantCulture),
                                            Damage = float.Parse(reader.GetAttribute("fDamage"), CultureInfo.InvariantCulture)
                                        });
                                        break;
                                    }
                                case ("InteractionStatList"):
                                    {

                                        statboosts[typeof(InteractionStatList)] = new GenericStatboost<InteractionStatList>(EStatboostType.type_Additive, new InteractionStatList()
                                        {
                                            MaxResources = float.Parse(reader.GetAttribute("fMaxResources"), CultureInfo.InvariantCulture),
                                            Range = float.Parse(reader.GetAttribute("fRange"), CultureInfo.InvariantCulture),
                                            FoodGatherSpeed = float.Parse(reader.GetAttribute("fFoodGatherSpeed"), CultureInfo.InvariantCulture),
                                            CrystalGatherSpeed = float.Parse(reader.GetAttribute("fCrystalGatherSpeed"), CultureInfo.InvariantCulture),
                                            Power = float.Parse(reader.GetAttribute("fPower"), CultureInfo.InvariantCulture)
                                        });
                                        break;
                                    }
                                case ("EnergyStatList"):
                                    {
                                        statboosts[typeof(EnergyStatList)] = new GenericStatboost<EnergyStatList>(EStatboostType.type_Additive, new EnergyStatList()
                                        {
                                            EnergyRegen = float.Parse(reader.GetAttribute("fEnergyRegen"), CultureInfo.InvariantCulture),
                                            MaxEnergy = float.Parse(reader.GetAttribute("fMaxEnergy"), CultureInfo.InvariantCulture)
                                        });
                                        break;
                                    }
                                case ("EfficiencyStatList"):
                                    {
                                        statboosts[typeof(EfficiencyStatList)] = new GenericStatboost<EfficiencyStatList>(EStatboostType.type_Additive, new EfficiencyStatList()
                                        {
                                            CostReduction = float.Parse(reader.GetAttribute("fCostReduction"), CultureInfo.InvariantCulture),
                                            RechargeSpeed = float.Parse(reader.GetAttribute("fRechargeSpeed"), CultureInfo.InvariantCulture)
                                        });
                                        break;
                                    }
                                case ("Stats"):
                                    {
                                        // Only sets the flag; the while condition then stops
                                        // before another Read, leaving the reader on the closing
                                        // tag for the outer loop to step past.
                                        blockEnded = true;
                                        break;
                                    }
                            }
                        }
                        break;
                    }
                case ("Settings"):
                    {
                        blockEnded = false;
                        while (!blockEnded && reader.Read())
                        {
                            // The closing "Settings" tag ends the loop; every other start tag
                            // is a component element, and whitespace and other end tags are
                            // passed over.
                            if (reader.Name == "Settings")
                            {
                                // Same stop as in the Stats block: the closing Settings tag ends
                                // the inner loop without reading further.
                                blockEnded = true;
                            }
                            else if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Each component element becomes one data object. Its element name
                                // is the component ID, and each attribute becomes one setting
                                // whose value is stored as an unparsed string.
                                EntitySettingsDataObject dataObject = new EntitySettingsDataObject();
                                dataObject.sUniqueComponentID = reader.Name;
                                // MoveToNextAttribute walks the element's attributes in turn.
                                // MoveToElement afterwards returns the reader to the element node,
                                // so the next Read continues after the element rather than from an
                                // attribute.
                                while (reader.MoveToNextAttribute())
                                {
                                    dataObject.oSettingsCollection[reader.Name] = reader.Value;
                                }
                                reader.MoveToElement();
                                // A second element with the same name replaces the earlier data
                                // object rather than merging the attributes of the two.
                                settings[dataObject.sUniqueComponentID] = dataObject;
                            }
                        }
                        break;
                    }
            };
        }
        AddEntity(entityname, statboosts, settings);
    }

    /// <summary>
    /// Splits one entity's rows into sub-blocks and hands each to its deserializer. The tag comes
    /// from column 0 of the first row whatever depth is, and that row is removed from the caller's
    /// list. After that, a non-empty cell at depth starts a sub-block. For example, with depth 1
    /// the rows [Worker], [,Stats], [,,EntityStatList], [,,,fMovementSpeed,2], [,,,fVisionRange,8],
    /// [,Settings] give a four-row Stats group and a one-row Settings group.
    /// </summary>
    public void ReadEntityFromCSV(List<string[]> data, int depth)
    {
        // Both stay null until their sub-block is read. A sub-block that fails also sets its
        // dictionary back to null, because the deserializers return null on failure.
        Dictionary<Type, GenericStatboost> statboosts = null;
        Dictionary<string, EntitySettingsDataObject> settings = null;
        List<string[]> currentEntityData = null;
        if (data.Count > 0)
        {
            string entitytag = data[0][0];
            if (data.Count > 1)
            {
                // Removing the tag row mutates the caller's list; from here on every row belongs
                // to some sub-block.
                data.RemoveAt(0);
                foreach (string[] row in data)
                {
                    // An empty cell at depth marks a continuation row. A non-empty one closes the
                    // current group, which is dispatched at this point before a fresh list is
                    // started.
                    if (row[depth] != string.Empty)
                    {
                        if(currentEntityData != null)
                        {
                            // The group's first row names the block. Each deserializer gets
                            // depth+1 because the next level of names sits one column further
                            // right.
                            if (currentEntityData[0][depth] == "Stats")
                            {
                                statboosts = DeserializeStatlist(currentEntityData, depth + 1);
                            }
                            else if (currentEntityData[0][depth] == "Settings")
                            {
                                settings = DeserializeComponents(currentEntityData, depth + 1);
                            }
                            else
                            {
                                Debug.LogWarning("Cannot parse entity subblock \"" + currentEntityData[0][depth] + "\" for " + entitytag);
                            }
                        }
                        // The first row after the tag row must open a sub-block, since
                        // currentEntityData is still null before this assignment and the Add below
                        // would fail.
                        currentEntityData = new List<string[]>();
                    }
                    currentEntityData.Add(row);
                }
                // The loop only dispatches a group when the next group starts, so the group still
                // open after the loop is handled here in the same way.
                if (currentEntityData[0][depth] == "Stats")
                {
                    statboosts = DeserializeStatlist(currentEntityData, depth + 1);
                }
                else if (currentEntityData[0][depth] == "Settings")
                {
                    settings = DeserializeComponents(currentEntityData, depth + 1);
                }
                else
                {
                    Debug.LogWarning("Cannot parse entity subblock \"" + currentEntityData[0][depth] + "\" for " + entitytag);
                }
                // The entity is only added when a non-empty stat block was read; if a sub-block
                // is repeated, only the last one of each kind is kept.
                if (statboosts != null && statboosts.Count > 0)
                {
                    // SerializeGameSettings writes a "Settings" block for every entity, empty when
                    // it has no component settings; such an entity keeps its stats.
                    AddEntity(entitytag, statboosts, settings ?? new Dictionary<string, EntitySettingsDataObject>());
                }
                else
                {
                    Debug.LogWarning("No stats were found for " + entitytag);
                }
            }
            else
            {
                Debug.LogWarning("Attempting to read " + entitytag + " from datablock but no data is present");
            }
        }
        else
        {
            Debug.LogWarning("Attempting to read entity from empty datablock");
        }
    }

    /// <summary>
    /// Turns one Stats group into a boost for each stat list type. The Stats header row is removed
    /// from the list passed in, then the rows are regrouped by the cell at depth and each group
    /// goes to DeserializeStat. Any failed group makes the whole result null. If that was the last
    /// Stats block, ReadEntityFromCSV skips the entity. A Stats header with nothing under it also
    /// returns null.
    /// </summary>
    private Dictionary<Type, GenericStatboost> DeserializeStatlist(List<string[]> data, int depth)
    {
        Dictionary<Type, GenericStatboost> returndict = new Dictionary<Type, GenericStatboost>();
        List<string[]> currentStatData = null;
        string currentstattag = string.Empty;
        // This mutates the group list owned by ReadEntityFromCSV, which does not use it again
        // after this call.
        data.RemoveAt(0);
        if (data.Count > 0)
        {
            GenericStatboost temp = null;
            foreach (string[] statdata in data)
            {
                // A non-empty cell at depth names a new stat list; rows with an empty cell there
                // are its value rows. The first row after the header must name a list, since
                // currentStatData is null until then.
                if(statdata[depth] != string.Empty)
                {
                    if(currentStatData != null)
                    {
                        currentstattag = currentStatData[0][depth];
                        temp = DeserializeStat(currentStatData, depth);
                        if (temp != null)
                        {
                            // Keyed by what GetStatType returns rather than by the tag text, so
                            // two boosts reporting the same type keep only the later one.
                            returndict[temp.GetStatType()] = temp;
                        }
                        else
                        {
                            Debug.LogWarning("Reading " + currentstattag + " has failed, statlist is now invalid");
                            return null;
                        }
                    }
                    currentStatData = new List<string[]>();
                }
                currentStatData.Add(statdata);
            }
            // The last stat list is still open after the loop and goes through the same call and
            // failure rule here.
            currentstattag = currentStatData[0][depth];
            temp = DeserializeStat(currentStatData, depth);
            if (temp != null)
            {
                returndict[temp.GetStatType()] = temp;
            }
            else
            {
                Debug.LogWarning("Reading " + currentstattag + " has failed, statlist is now invalid");
                return null;
            }
        }
        else
        {
            Debug.LogWarning("Attempting to read statlist from empty datablock");
            return null;
        }
        
        return returndict;
    }

    /// <summary>
    /// Builds one additive stat boost from a group whose first row names the list type in column
    /// depth. Each value row has the field name at depth+1 and the number at depth+2. The row count
    /// after the header must lie between the fields read and the rows the writer emits, for
    /// example 2 to 3 for EntityStatList or 3 to 4 for DefenseStatList.
    /// </summary>
    private GenericStatboost DeserializeStat(List<string[]> data, int depth)
    {
        // A group needs its type row plus at least one value row to get past this check. The
        // per-type checks below then demand more.
        if (data.Count > 1)
        {
            switch (data[0][depth])
            {
                case "EntityStatList":
                    {
                        // Each case removes the type row from the caller's list before counting,
                        // so every limit below counts value rows only.
                        data.RemoveAt(0);
                        EntityStatList list = new EntityStatList();
                        // EntityStatList takes two or three value rows. A row whose field name
                        // matches no case is passed over but still counts toward the limit, and a
                        // field given twice keeps its last value.
                        if (data.Count >= 2)
                        {
                            if (data.Count <= 3)
                            {
                                foreach (string[] var in data)
                                {
                                    switch (var[depth + 1])
                                    {
                                        case ("fMovementSpeed"):
                                            {
                                                // "2.5" reads as 2.5 regardless of the system
                                                // locale. A cell that is not a number makes
                                                // float.Parse throw, and nothing in this call chain
                                                // catches it.
                                                list.MovementSpeed = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fVisionRange"):
                                            {
                                                list.VisionRange = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                    }
                                }
                                return new GenericStatboost<EntityStatList>(EStatboostType.type_Additive, list);
                            }
                            else
                            {
                                Debug.LogWarning("Attempted to read EntityStatList but too many values have been found");
                                return null;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Attempted to read EntityStatList but insufficient values have been found");
                            return null;
                        }
                    }
                case "DefenseStatList":
                    {
                        data.RemoveAt(0);
                        DefenseStatList list = new DefenseStatList();
                        // DefenseStatList takes three or four value rows for its three field
                        // names. A field left out keeps whatever new DefenseStatList() gave it.
                        if (data.Count >= 3)
                        {
                            if (data.Count <= 4)
                            {
                                foreach (string[] var in data)
                                {
                                    switch (var[depth + 1])
                                    {
                                        case ("fHealthRegen"):
                                            {
                                                list.HealthRegen = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fMaxHealth"):
                                            {
                                                list.MaxHealth = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fArmor"):
                                            {
                                                list.Armor = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                    }
                                }
                                return new GenericStatboost<DefenseStatList>(EStatboostType.type_Additive, list);
                            }
                            else
                            {
                                Debug.LogWarning("Attempted to read DefenseStatList but too many values have been found");
                                return null;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Attempted to read DefenseStatList but insufficient values have been found");
                            return null;
                        }
                    }
                case "AttackStatList":
                    {
                        data.RemoveAt(0);
                        AttackStatList list = new AttackStatList();
                        // Exactly five value rows are accepted here, even though only three field
                        // names are matched. The remaining rows are passed over.
                        if (data.Count >= 5)
                        {
                            if (data.Count <= 5)
                            {
                                foreach (string[] var in data)
                                {
                                    switch (var[depth + 1])
                                    {
                                        case ("fSpeed"):
                                            {
                                                list.Speed = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fDamage"):
                                            {
                                                list.Damage = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fRange"):
                                            {
                                                list.Range = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                    }
                                }
                                return new GenericStatboost<AttackStatList>(EStatboostType.type_Additive, list);
                            }
                            else
                            {
                                Debug.LogWarning("Attempted to read AttackStatList but too many values have been found");
                                return null;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Attempted to read AttackStatList but insufficient values have been found");
                            return null;
                        }
                    }
                case "InteractionStatList":
                    {
                        data.RemoveAt(0);
                        InteractionStatList list = new InteractionStatList();
                        // Four to six value rows are accepted while five field names are matched,
                        // so one field may be left out and keep its value from new
                        // InteractionStatList().
                        if (data.Count >= 4)
                        {
                            if (data.Count <= 6)
                            {
                                foreach (string[] var in data)
                                {
                                    switch (var[depth + 1])
                                    {
                                        case ("fFoodGatherSpeed"):
                                            {
                                                list.FoodGatherSpeed = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fCrystalGatherSpeed"):
                                            {
                                                list.CrystalGatherSpeed = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fPower"):
                                            {
                                                list.Power = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fRange"):
                                            {
                                                list.Range = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fMaxResources"):
                                            {
                                                list.MaxResources = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                    }
                                }
                                return new GenericStatboost<InteractionStatList>(EStatboostType.type_Additive, list);
                            }
                            else
                            {
                                Debug.LogWarning("Attempted to read InteractionStatList but too many values have been found");
                                return null;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Attempted to read InteractionStatList but insufficient values have been found");
                            return null;
                        }
                    }
                case "EnergyStatList":
                    {
                        data.RemoveAt(0);
                        EnergyStatList list = new EnergyStatList();
                        // The minimum and maximum are both two, so exactly two value rows are
                        // accepted; with two field names, a repeated field leaves the other one at
                        // its initial value.
                        if (data.Count >= 2)
                        {
                            if (data.Count <= 2)
                            {
                                foreach (string[] var in data)
                                {
                                    switch (var[depth + 1])
                                    {
                                        case ("fMaxEnergy"):
                                            {
                                                list.MaxEnergy = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fEnergyRegen"):
                                            {
                                                list.EnergyRegen = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                    }
                                }
                                return new GenericStatboost<EnergyStatList>(EStatboostType.type_Additive, list);
                            }
                            else
                            {
                                Debug.LogWarning("Attempted to read EnergyStatList but too many values have been found");
                                return null;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Attempted to read EnergyStatList but insufficient values have been found");
                            return null;
                        }
                    }
                case "EfficiencyStatList":
                    {
                        data.RemoveAt(0);
                        EfficiencyStatList list = new EfficiencyStatList();
                        // Like EnergyStatList, exactly two value rows are accepted for two field
                        // names.
                        if (data.Count >= 2)
                        {
                            if (data.Count <= 2)
                            {
                                foreach (string[] var in data)
                                {
                                    switch (var[depth + 1])
                                    {
                                        case ("fCostReduction"):
                                            {
                                                list.CostReduction = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                        case ("fRechargeSpeed"):
                                            {
                                                list.RechargeSpeed = float.Parse(var[depth + 2], CultureInfo.InvariantCulture);
                                                break;
                                            }
                                    }
                                }
                                return new GenericStatboost<EfficiencyStatList>(EStatboostType.type_Additive, list);
                            }
                            else
                            {
                                Debug.LogWarning("Attempted to read EfficiencyStatList but too many values have been found");
                                return null;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Attempted to read EfficiencyStatList but insufficient values have been found");
                            return null;
                        }
                    }
            }
            // A type row naming none of the six list types returns null without a warning here.
            // DeserializeStatlist then logs the failure and discards the whole list.
            return null;
        }
        else
        {
            Debug.LogWarning("Attempting to read stats from empty datablock");
            return null;
        }
    }

    /// <summary>
    /// Turns one Settings group into component data objects. After the header row is removed, a row
    /// whose cell at depth is non-empty and differs from the current component's tag opens a new
    /// component. Any other row adds a setting, with the name at depth+1 and the value at depth+2.
    /// A component with no settings makes the whole result null, as does a Settings header with
    /// nothing under it.
    /// </summary>
    private Dictionary<string, EntitySettingsDataObject> DeserializeComponents(List<string[]> data, int depth)
    {
        Dictionary<string, EntitySettingsDataObject> returndict = new Dictionary<string, EntitySettingsDataObject>();
        string currenttag = string.Empty;
        EntitySettingsDataObject currentsettings = null;
        // Removes the Settings header from the caller's group list, so only component and setting
        // rows remain.
        data.RemoveAt(0);
        if (data.Count > 0)
        {
            foreach (string[] component_data in data)
            {
                // Because of the comparison with currenttag, a row that repeats the current
                // component's name at depth is read as a setting row. It takes its name and value
                // from the next two cells instead of starting a duplicate component.
                if (component_data[depth] != string.Empty && currenttag != component_data[depth])
                {
                    currenttag = component_data[depth];
                    // Flushes the finished component before the next one starts. currentsettings
                    // is null only while the first component is being opened.
                    if(currentsettings != null)
                    {
                        if(currentsettings.sUniqueComponentID != string.Empty)
                        {
                            if(currentsettings.oSettingsCollection.Count > 0)
                            {
                                returndict[currentsettings.sUniqueComponentID] = currentsettings;
                            }
                            else
                            {
                                Debug.LogWarning("Attempting to add components without proper settings");
                                return null;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Attempted to add unnamed component");
                            return null;
                        }
                    }
                    // The new component's ID is the tag just read, which the condition above
                    // guarantees is non-empty.
                    currentsettings = new EntitySettingsDataObject();
                    currentsettings.sUniqueComponentID = currenttag;
                }
                else
                {
                    // The first row after the header must name a component, since currentsettings
                    // is still null before then. A setting name given twice keeps its last value.
                    currentsettings.oSettingsCollection[component_data[depth + 1]] = component_data[depth + 2];
                }
            }
            // The last component is still open after the loop and is flushed here under the same
            // rules as inside it.
            if (currentsettings.sUniqueComponentID != string.Empty)
            {
                if (currentsettings.oSettingsCollection.Count > 0)
                {
                    returndict[currentsettings.sUniqueComponentID] = currentsettings;
                }
                else
                {
                    Debug.LogWarning("Attempting to add components without proper settings");
                    return null;
                }
            }
            else
            {
                Debug.LogWarning("Attempted to add unnamed component");
                return null;
            }
        }
        else
        {
            Debug.LogWarning("Attempting to read Components from empty datablock");
            return null;
        }
        return returndict;
    }

    /// <summary>
    /// Appends each entity as indented CSV rows: its name at level 0, then a Stats header at level
    /// 1, with each boost writing its own rows from level 2. Next comes a Settings header at level
    /// 1, with each component ID at level 2 and each setting at level 3 as its name and value
    /// joined by a comma. The Settings header is written even when there are no component settings.
    /// Rows follow the dictionaries' enumeration order.
    /// </summary>
    public void SerializeGameSettings(StringBuilder csv)
    {
        foreach (KeyValuePair<string, EntityBaseSettings> keyvalue in aEntitySettings)
        {
            csv.AppendLine(Utility.CreateCSVLine(0, keyvalue.Key, 10)); //base entity dependent
            csv.AppendLine(Utility.CreateCSVLine(1, "Stats", 10)); 
            EntityBaseSettings settings = keyvalue.Value;
            foreach (KeyValuePair<Type, GenericStatboost> stat in settings.oStatboostCollection)
            {
                // Each boost writes its own rows starting at level 2, one level below the Stats
                // header, which DeserializeStatlist regroups on read.
                stat.Value.SerializeStatboost(2, csv, 10);
            }
            csv.AppendLine(Utility.CreateCSVLine(1, "Settings", 10));
            foreach (KeyValuePair<string, EntitySettingsDataObject> setting in keyvalue.Value.oComponentSettings)
            {
                // The component ID row is the level-2 name that DeserializeComponents uses to
                // start a new data object.
                csv.AppendLine(Utility.CreateCSVLine(2, setting.Value.sUniqueComponentID, 10));
                foreach (KeyValuePair<string, string> keyvaluepairs in setting.Value.oSettingsCollection)
                {
                    csv.AppendLine(Utility.CreateCSVLine(3, keyvaluepairs.Key + "," + keyvaluepairs.Value, 10));
                }
            }
           
        }
    }

    /// <summary>
    /// Adds defaults for every loaded BaseEntity, including assets not in a scene, from its
    /// components' SerializeStats/SerializeSettings and for fields marked with
    /// SerializationTagAttribute. Values already present are left alone, so file values take
    /// priority over the entity's current values.
    /// </summary>
    public void FixFileErrors()
    {
        // Entries are keyed by the object's name, so loaded entities sharing a name fill one
        // entry. Whichever of them is visited first supplies each missing value.
        BaseEntity[] entities = Resources.FindObjectsOfTypeAll<BaseEntity>();
        EntityBaseSettings settings;
        foreach (BaseEntity entity in entities)
        {
            Type tType = entity.GetType();
            // An entity absent from the file gets an empty entry here, so the lookups below always
            // find one with both dictionaries present.
            if (!aEntitySettings.Keys.Contains<string>(entity.name))
            {
                EntityBaseSettings newSettings = new EntityBaseSettings();
                newSettings.oStatboostCollection = new Dictionary<Type, GenericStatboost>();
                newSettings.oComponentSettings = new Dictionary<string, EntitySettingsDataObject>();
                aEntitySettings[entity.name] = newSettings;
            }
            // EntityBaseSettings is a struct, so this is a copy, but its two dictionaries are the
            // same objects as in the stored entry. The additions below therefore change the stored
            // dictionaries directly, and the write-back at the end stores the same references
            // again.
            settings = aEntitySettings[entity.name];

            // GetFields without binding flags returns public fields only, so a non-public field
            // carrying SerializationTagAttribute is not collected.
            FieldInfo[] fields = tType.GetFields();
            fields = fields.Where(prop => System.Attribute.IsDefined(prop, typeof(SerializationTagAttribute))).ToArray();
            foreach (FieldInfo property in fields)
            {
                SerializationTagAttribute serializationtag = System.Attribute.GetCustomAttribute(property, typeof(SerializationTagAttribute)) as SerializationTagAttribute;
                // A tagged field's setting goes under the attribute's ClassTag rather than under
                // the field's declaring type, so fields from several classes can share one data
                // object. A missing or null object for that tag is created first.
                if (!settings.oComponentSettings.Keys.Contains<string>(serializationtag.ClassTag) ||
                    settings.oComponentSettings[serializationtag.ClassTag] == null)
                {
                    EntitySettingsDataObject dataObject = new EntitySettingsDataObject();
                    dataObject.sUniqueComponentID = serializationtag.ClassTag;
                    settings.oComponentSettings[serializationtag.ClassTag] = dataObject;
                }
                if (!settings.oComponentSettings[serializationtag.ClassTag].oSettingsCollection.Keys.Contains<string>(property.Name))
                {
                    // The current field value is turned into a string with ToString, so a field
                    // holding null throws here.
                    settings.oComponentSettings[serializationtag.ClassTag].oSettingsCollection[property.Name] = property.GetValue(entity).ToString();
                }
            }

            // Components are visited in the order GetComponents returns them. For a stat type or
            // component ID that two components both supply, the first one visited wins.
            BaseEntityComponent[] entitycomponent = entity.gameObject.GetComponents<BaseEntityComponent>();
            foreach (BaseEntityComponent component in entitycomponent)
            {
                // The component's own stats and settings, where the entry has none of that kind yet.
                foreach (KeyValuePair<Type, GenericStatboost> stat in component.SerializeStats(new Dictionary<Type, GenericStatboost>()))
                {
                    if (!settings.oStatboostCollection.ContainsKey(stat.Key))
                        settings.oStatboostCollection[stat.Key] = stat.Value;
                }
                // A component's whole data object is taken only when its ID is absent. If the file
                // already has that component, none of the object's extra settings are merged in,
                // though tagged fields below can still add single keys.
                foreach (KeyValuePair<string, EntitySettingsDataObject> setting in component.SerializeSettings(new Dictionary<string, EntitySettingsDataObject>()))
                {
                    if (!settings.oComponentSettings.ContainsKey(setting.Key))
                        settings.oComponentSettings[setting.Key] = setting.Value;
                }
                Type tCompType = component.GetType();
                fields = tCompType.GetFields();
                fields = fields.Where(prop => System.Attribute.IsDefined(prop, typeof(SerializationTagAttribute))).ToArray();
                // The same per-field merge as for the entity's own fields, reading each value from
                // the component instead of the entity.
                foreach (FieldInfo property in fields)
                {
                    SerializationTagAttribute serializationtag = System.Attribute.GetCustomAttribute(property, typeof(SerializationTagAttribute)) as SerializationTagAttribute;
                    if(!settings.oComponentSettings.Keys.Contains<string>(serializationtag.ClassTag) ||
                        settings.oComponentSettings[serializationtag.ClassTag] == null)
                    {
                        EntitySettingsDataObject dataObject = new EntitySettingsDataObject();
                        dataObject.sUniqueComponentID = serializationtag.ClassTag;
                        settings.oComponentSettings[serializationtag.ClassTag] = dataObject;
                    }
                    if (!settings.oComponentSettings[serializationtag.ClassTag].oSettingsCollection.Keys.Contains<string>(property.Name))
                    {
                        settings.oComponentSettings[serializationtag.ClassTag].oSettingsCollection[property.Name] = property.GetValue(component).ToString();
                    }
                }
            }
            aEntitySettings[entity.name] = settings;
        }
    }

    /// <summary>
    /// Returns false and a default struct, whose two dictionaries are null, when the name is
    /// absent. On success the struct is a copy, but its dictionaries are the stored ones, so
    /// changing them changes the container's entry.
    /// </summary>
    public bool GetAlternateEntitySetting(string name, out EntityBaseSettings baseSettings)
    {
        baseSettings = default(EntityBaseSettings);
        if(aEntitySettings.Keys.Contains<string>(name))
        {
            baseSettings = aEntitySettings[name];
            return true;
        }
        return false;
    }
}
