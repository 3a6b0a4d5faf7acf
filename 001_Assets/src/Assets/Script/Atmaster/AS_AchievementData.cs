/*
 * Builds lists of progress updates for achievements held in three tables on
 * AS_AchievementsTable.instance (normal, CharLimit and achEvent), and answers yes/no questions
 * about those tables. A group value picks the table: GROUP_C selects CharLimit, GROUP_E selects
 * achEvent, and any other value selects normal. A candidate must match the requested type and
 * either be unfinished or have reached its target with completedAt still 0. Its prerequisite,
 * named by depend, must be complete in the same table. Event candidates are also filtered by
 * weekday, by DailyList membership when random is set, and by a start/end window on
 * server-adjusted time. The builders copy id, version, week and bingo into fresh
 * AS_AchievementDefine objects with the new curCount and only read the table entries.
 */
using System;
using System.Collections.Generic;

public class AS_AchievementsCheck {
    /// <summary>
    /// Predicate for checkNew, created on the first call through the ?? assignment and then reused
    /// by every later call, since the field is static.
    /// </summary>
    private static Predicate<AS_AchievementDefine> acl;
    /// <summary>
    /// Predicate for checkComplete, created lazily and cached in the same way as acl.
    /// </summary>
    private static Predicate<AS_AchievementDefine> acm;

    /// <summary>
    /// Searches normal, then CharLimit, then achEvent for an entry with this id and version whose
    /// curCount has reached cdCount. The first match is returned, so a normal entry wins over one
    /// with the same id and version in the other tables. Returns null when no table has a matching
    /// complete entry, including when a match exists but is unfinished.
    /// </summary>
    public static AS_AchievementDefine GetComplete(int id, int ver)
    {
        AS_AchievementDefine x;

        if((x = AS_AchievementsTable.instance.normal.table.Find(delegate (AS_AchievementDefine a) {
            return a.id == id && a.version == ver && a.curCount >= a.cdCount;
        })) != null)
            return x;

        if((x = AS_AchievementsTable.instance.CharLimit.table.Find(delegate (AS_AchievementDefine a) {
            return a.id == id && a.version == ver && a.curCount >= a.cdCount;
        })) != null)
            return x;

        if((x = AS_AchievementsTable.instance.achEvent.table.Find(delegate (AS_AchievementDefine a) {
            return a.id == id && a.version == ver && a.curCount >= a.cdCount;
        })) != null)
            return x;

        return null;
    }

    /// <summary>
    /// Returns true as soon as any table holds an entry whose curCount is exactly 0, and false
    /// otherwise.
    /// </summary>
    public static bool checkNew()
    {
        List<AS_AchievementDefine>[] lists = new List<AS_AchievementDefine>[] {
            AS_AchievementsTable.instance.normal.table,
            AS_AchievementsTable.instance.CharLimit.table,
            AS_AchievementsTable.instance.achEvent.table,
        };

        // Null tables are skipped, so a table that has not been loaded counts as having no
        // entries.
        for(int i = 0; i < lists.Length; ++i)
            if(lists[i] != null)
                if(lists[i].Exists(acl ?? (acl = delegate (AS_AchievementDefine x) {
                    return x.curCount == 0;
                })))
                    return true;


        return false;
    }

    /// <summary>
    /// Returns true when any table holds an entry that has reached cdCount while its gain flag is
    /// still false; otherwise returns false.
    /// </summary>
    public static bool checkComplete()
    {

        List<AS_AchievementDefine>[] lists = new List<AS_AchievementDefine>[] {
            AS_AchievementsTable.instance.normal.table,
            AS_AchievementsTable.instance.CharLimit.table,
            AS_AchievementsTable.instance.achEvent.table,
        };

        for(int i = 0; i < lists.Length; ++i)
            if(lists[i] != null)
                if(lists[i].Exists(acm ?? (acm = delegate (AS_AchievementDefine x) {
                    return !x.gain && x.cdCount <= x.curCount;
                })))
                    return true;

        return false;
    }

    /// <summary>
    /// Checks the prerequisite against the table that the two-argument overload picks for GROUP_N.
    /// </summary>
    public static bool Depend(AS_AchievementDefine def)
    {
        return Depend(def, AS_AchievementType.GROUP_N);
    }

    /// <summary>
    /// Reports whether the prerequisite of def is satisfied. The prerequisite is looked up only by
    /// id in the chosen group's table, and its version is not compared.
    /// </summary>
    public static bool Depend(AS_AchievementDefine def, int group)
    {
        List<AS_AchievementDefine> table;
        // A depend of zero or less means the achievement has no prerequisite, so it counts as
        // satisfied without reading any table.
        if(def.depend <= 0)
            return true;

        // Same group-to-table mapping as the update builders: GROUP_C, then GROUP_E, otherwise
        // normal.
        if(group == AS_AchievementType.GROUP_C)
            table = AS_AchievementsTable.instance.CharLimit.table;
        else if(group == AS_AchievementType.GROUP_E)
            table = AS_AchievementsTable.instance.achEvent.table;
        else
            table = AS_AchievementsTable.instance.normal.table;
        // True only when some entry has the prerequisite id and its curCount has reached its
        // cdCount.
        return table.Exists(delegate (AS_AchievementDefine x) {
            return x.id == def.depend && x.curCount >= x.cdCount;
        });
    }

    /// <summary>
    /// Convenience overload that advances each matching achievement by exactly 1.
    /// </summary>
    public static List<AS_AchievementDefine> getUpdateByAdd(int group, int type)
    {
        return getUpdateByAdd(group, type, 1);
    }

    /// <summary>
    /// Advances every eligible achievement of this type in the group's table by add and returns the
    /// new records.
    /// </summary>
    public static List<AS_AchievementDefine> getUpdateByAdd(int group, int type, int add)
    {
        List<AS_AchievementDefine> table;
        List<AS_AchievementDefine> update;
        if(group == AS_AchievementType.GROUP_C)
            table = AS_AchievementsTable.instance.CharLimit.table;
        else if(group == AS_AchievementType.GROUP_E)
            table = AS_AchievementsTable.instance.achEvent.table;
        else
            table = AS_AchievementsTable.instance.normal.table;
        update = new List<AS_AchievementDefine>();
        // Until downLoadState is true, or when the table is null, the empty list is returned.
        if(AS_AchievementsTable.instance.downLoadState)
            if(table != null) {
                // Normal and CharLimit entries need only the type match, the
                // unfinished-or-uncommitted test and the prerequisite. The inner Exists reads the
                // captured variable table while FindAll is still running, so it still scans the
                // whole group table; the reassignment to the filtered list happens only after
                // FindAll returns.
                if(group != AS_AchievementType.GROUP_E)
                    table = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if(x.curCount < x.cdCount || x.completedAt == 0)
                                return x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                    return y.id == x.depend && y.curCount >= y.cdCount;
                                });
                        return false;
                    });
                else {
                    // Server time is approximated by subtracting serverTSOffset seconds from the
                    // local clock. The weekday cast gives 0 for Sunday through 6 for Saturday.
                    DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
                    int week = (int) TimeNow.DayOfWeek;
                    // A week of -1 or 7 matches any day, and any other value must equal today's
                    // number. An entry with random set must also have its id in DailyList. The
                    // start and end bounds are both inclusive.
                    table = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if(x.curCount < x.cdCount || x.completedAt == 0)
                                if(x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                    return y.id == x.depend && y.curCount >= y.cdCount;
                                }))
                                    if(x.week == -1 || x.week == week || x.week == 7)
                                        if(!x.random || AS_AchievementsTable.instance.DailyList.Exists(delegate(int z) {
                                            return z == x.id;
                                        }))
                                            return x.start <= TimeNow && TimeNow <= x.end;
                        return false;
                    });
                }

                // Example: curCount 8, add 5 and cdCount 10 gives 13, which is clamped to 10. An
                // entry already at 10 with completedAt 0 becomes 11 and is clamped back to 10, so
                // it is sent again at its target.
                for(int i = 0; i < table.Count; ++i) {
                    AS_AchievementDefine data = new AS_AchievementDefine();
                    data.id = table[i].id;     // id
                    data.version = table[i].version;
                    data.curCount = table[i].curCount + add; // curCount;
                    data.week = table[i].week;
                    data.bingo = table[i].bingo;
                    if(data.curCount > table[i].cdCount)
                        data.curCount = table[i].cdCount;

                    update.Add(data);
                }
            }

        return update;
    }

    /// <summary>
    /// Sets progress to an absolute value instead of adding to it. An unfinished entry qualifies
    /// only when the new value is higher than its stored count. A complete entry qualifies only
    /// when completedAt is 0.
    /// </summary>
    public static List<AS_AchievementDefine> getUpdate(int group, int type, int curCount)
    {
        List<AS_AchievementDefine> table;
        List<AS_AchievementDefine> update;

        if(group == AS_AchievementType.GROUP_C)
            table = AS_AchievementsTable.instance.CharLimit.table;
        else if(group == AS_AchievementType.GROUP_E)
            table = AS_AchievementsTable.instance.achEvent.table;
        else
            table = AS_AchievementsTable.instance.normal.table;
        update = new List<AS_AchievementDefine>();
        if(AS_AchievementsTable.instance.downLoadState)
            if(table != null) {
                if(group != AS_AchievementType.GROUP_E)
                    table = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if((x.curCount < x.cdCount && x.curCount < curCount) || (x.curCount >= x.cdCount && x.completedAt == 0))
                                return x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                    return y.id == x.depend && y.curCount >= y.cdCount;
                                });
                        return false;
                    });
                else {
                    DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
                    int week = (int) TimeNow.DayOfWeek;
                    table = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if((x.curCount < x.cdCount && x.curCount < curCount) || (x.curCount >= x.cdCount && x.completedAt == 0))
                                if(x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                    return y.id == x.depend && y.curCount >= y.cdCount;
                                }))
                                    if(x.week == -1 || x.week == week || x.week == 7)
                                        if(!x.random || AS_AchievementsTable.instance.DailyList.Exists(delegate(int z) {
                                            return z == x.id;
                                        }))
                                            return x.start <= TimeNow && TimeNow <= x.end;
                        return false;
                    });
                }


                for(int i = 0; i < table.Count; ++i) {
                    AS_AchievementDefine data = new AS_AchievementDefine();
                    data.id = table[i].id;     // id
                    data.version = table[i].version;
                    data.week = table[i].week;
                    data.bingo = table[i].bingo;
                    // The new count is the larger of the stored count and curCount, then capped at
                    // cdCount. Example: stored 3, curCount 5 and cdCount 10 gives 5. Stored 3 and
                    // curCount 12 gives 10.
                    data.curCount = table[i].curCount < curCount ? curCount : table[i].curCount; // curCount;
                    if(data.curCount >= table[i].cdCount)
                        data.curCount = table[i].cdCount;
                    update.Add(data);
                }
            }

        return update;
    }

    /// <summary>
    /// Same as the absolute-value overload, but an entry also qualifies only when its cdID list
    /// contains id.
    /// </summary>
    public static List<AS_AchievementDefine> getUpdate(int group, int type, int id, int curCount)
    {
        List<AS_AchievementDefine> table;
        List<AS_AchievementDefine> update;

        if(group == AS_AchievementType.GROUP_C)
            table = AS_AchievementsTable.instance.CharLimit.table;
        else if(group == AS_AchievementType.GROUP_E)
            table = AS_AchievementsTable.instance.achEvent.table;
        else
            table = AS_AchievementsTable.instance.normal.table;
        update = new List<AS_AchievementDefine>();
        if(AS_AchievementsTable.instance.downLoadState)
            if(table != null) {

                // The cdID test limits the update to achievements that list this id. The remaining
                // filters match the other builders.
                if(group != AS_AchievementType.GROUP_E)
                    table = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if((x.curCount < x.cdCount && x.curCount < curCount) || (x.curCount >= x.cdCount && x.completedAt == 0))
                                if(x.cdID.Exists(delegate (int y) {
                                    return y == id;
                                }))
                                    return x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                        return y.id == x.depend && y.curCount >= y.cdCount;
                                    });
                        return false;
                    });
                else {
                    DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
                    int week = (int) TimeNow.DayOfWeek;
                    table = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if((x.curCount < x.cdCount && x.curCount < curCount) || (x.curCount >= x.cdCount && x.completedAt == 0))
                                if(x.cdID.Exists(delegate (int y) {
                                    return y == id;
                                }))
                                    if(x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                        return y.id == x.depend && y.curCount >= y.cdCount;
                                    }))
                                        if(x.week == -1 || x.week == week || x.week == 7)
                                            if(!x.random || AS_AchievementsTable.instance.DailyList.Exists(delegate(int z) {
                                            return z == x.id;
                                            }))
                                                return x.start <= TimeNow && TimeNow <= x.end;
                        return false;
                    });
                }

                for(int i = 0; i < table.Count; ++i) {
                    AS_AchievementDefine data = new AS_AchievementDefine();
                    data.id = table[i].id;     // id
                    data.version = table[i].version;
                    data.week = table[i].week;
                    data.bingo = table[i].bingo;
                    // Example: cdID contains id, stored 4, curCount 7 and cdCount 6 gives 7, which
                    // is capped at 6.
                    data.curCount = table[i].curCount < curCount ? curCount : table[i].curCount; // curCount;
                    if(data.curCount >= table[i].cdCount)
                        data.curCount = table[i].cdCount;
                    update.Add(data);
                }
            }

        return update;
    }


    /// <summary>
    /// Collects CHAR_LEVEL achievements from all three tables and sets each one's progress to the
    /// highest level among the characters in its cdID list. Normal entries skip the weekday,
    /// DailyList and time-window checks. The achEvent and CharLimit entries in this method go
    /// through those checks.
    /// </summary>
    public static List<AS_AchievementDefine> getUpdateAllCharLevel()
    {
        List<AS_AchievementDefine> update = new List<AS_AchievementDefine>();
        List<AS_AchievementDefine> table = AS_AchievementsTable.instance.normal.table.FindAll(delegate (AS_AchievementDefine x) {
            if(x.type == AS_AchievementType.CHAR_LEVEL)
                if(x.curCount < x.cdCount || x.completedAt == 0)
                    return x.depend <= 0 || AS_AchievementsTable.instance.normal.table.Exists(delegate (AS_AchievementDefine y) {
                        return y.id == x.depend && y.curCount >= y.cdCount;
                    });

            return false;
        });
        var TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
        var week = (int) TimeNow.DayOfWeek;
        table.AddRange(AS_AchievementsTable.instance.achEvent.table.FindAll(delegate (AS_AchievementDefine x) {
            if(x.type == AS_AchievementType.CHAR_LEVEL)
                if(x.curCount < x.cdCount || x.completedAt == 0)
                    if(x.depend <= 0 || AS_AchievementsTable.instance.achEvent.table.Exists(delegate (AS_AchievementDefine y) {
                        return y.id == x.depend && y.curCount >= y.cdCount;
                    }))
                        if(x.week == -1 || x.week == week || x.week == 7)
                            if(!x.random || AS_AchievementsTable.instance.DailyList.Exists(delegate(int z) {
                                return z == x.id;
                            }))
                                return x.start <= TimeNow && TimeNow <= x.end;
            return false;
        }));
        table.AddRange(AS_AchievementsTable.instance.CharLimit.table.FindAll(delegate (AS_AchievementDefine x) {
            if(x.type == AS_AchievementType.CHAR_LEVEL)
                if(x.curCount < x.cdCount || x.completedAt == 0)
                    if(x.depend <= 0 || AS_AchievementsTable.instance.CharLimit.table.Exists(delegate (AS_AchievementDefine y) {
                        return y.id == x.depend && y.curCount >= y.cdCount;
                    }))
                        if(x.week == -1 || x.week == week || x.week == 7)
                            if(!x.random || AS_AchievementsTable.instance.DailyList.Exists(delegate(int z) {
                                return z == x.id;
                            }))
                                return x.start <= TimeNow && TimeNow <= x.end;
            return false;
        }));
        // Maps each character ID in charData to its highest level. When an ID appears more than
        // once, the larger level is kept. Example: ID 5 at levels 12 and 30 maps to 30.
        var tabCharMap = new Dictionary<int, int>();

        for(int i = 0; i < AS_GlobalData.Instance.charData.Count; ++i) {
            var charData = AS_GlobalData.Instance.charData[i];
            int temp = 0;
            if(tabCharMap.TryGetValue(charData.ID, out temp)) {
                if(charData.level > temp) {
                    tabCharMap[charData.ID] = charData.level;
                }
            }
            else {

                tabCharMap.Add(charData.ID, charData.level);
            }
        }
        for(int i = 0; i < table.Count; ++i) {
            // An achievement with an empty cdID list cannot be measured, so it is logged and
            // skipped instead of being sent with level 0.
            if(table[i].cdID.Count == 0) {
                AS_Log.Error("error - getUpdateAllCharLevel - cdID empty " + table[i].id);
                continue;
            }
            // Takes the highest level among the listed characters found in the map. Characters not
            // in charData add nothing, so highLevel stays 0 when none of them are present.
            int highLevel = 0;
            for(int j = 0; j < table[i].cdID.Count; ++j) {
                int charID = table[i].cdID[j];
                int level = 0;
                if(tabCharMap.TryGetValue(charID, out level)) {
                    if(level > highLevel)
                        highLevel = level;
                }
            }
            // A record is emitted when the level beats the stored progress, or when the entry is
            // already at or past its target. Example: cdCount 50, stored 20 and highLevel 35 gives
            // 35. With highLevel 70, the count is capped at 50.
            if(table[i].curCount < highLevel || table[i].curCount >= table[i].cdCount) {
                AS_AchievementDefine data = new AS_AchievementDefine();
                data.id = table[i].id;     // id
                data.version = table[i].version;
                data.curCount = highLevel; // curCount;
                data.week = table[i].week;
                data.bingo = table[i].bingo;
                if(data.curCount > table[i].cdCount)
                    data.curCount = table[i].cdCount;

                update.Add(data);
            }
        }
        return update;

    }

    /// <summary>
    /// Combines the cdID filter with an increment: each eligible achievement that lists id in cdID
    /// advances by add.
    /// </summary>
    public static List<AS_AchievementDefine> getUpdateByAdd(int group, int type, int id, int add)
    {
        List<AS_AchievementDefine> table;
        List<AS_AchievementDefine> update;

        update = new List<AS_AchievementDefine>();
        if(group == AS_AchievementType.GROUP_C)
            table = AS_AchievementsTable.instance.CharLimit.table;
        else if(group == AS_AchievementType.GROUP_E)
            table = AS_AchievementsTable.instance.achEvent.table;
        else
            table = AS_AchievementsTable.instance.normal.table;
        if(AS_AchievementsTable.instance.downLoadState)
            if(table != null) {
                if(group != AS_AchievementType.GROUP_E)
                    table = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if(x.curCount < x.cdCount || x.completedAt == 0)
                                if(x.cdID.Exists(delegate (int y) {
                                    return y == id;
                                }))
                                    return x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                        return y.id == x.depend && y.curCount >= y.cdCount;
                                    });
                        return false;
                    });
                else {
                    DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
                    int week = (int) TimeNow.DayOfWeek;
                    table = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if(x.curCount < x.cdCount || x.completedAt == 0)
                                if(x.cdID.Exists(delegate (int y) {
                                    return y == id;
                                }))
                                    if(x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                        return y.id == x.depend && y.curCount >= y.cdCount;
                                    }))
                                        if(x.week == -1 || x.week == week || x.week == 7)
                                            if(!x.random || AS_AchievementsTable.instance.DailyList.Exists(delegate(int z) {
                                                return z == x.id;
                                            }))
                                                return x.start <= TimeNow && TimeNow <= x.end;
                        return false;
                    });
                }

                // Example: stored 1, add 2 and cdCount 2 gives 3, which is clamped to 2.
                for(int i = 0; i < table.Count; ++i) {
                    AS_AchievementDefine data = new AS_AchievementDefine();
                    data.id = table[i].id;     // id
                    data.version = table[i].version;
                    data.curCount = table[i].curCount + add; // curCount;
                    data.week = table[i].week;
                    data.bingo = table[i].bingo;
                    if(data.curCount > table[i].cdCount)
                        data.curCount = table[i].cdCount;

                    update.Add(data);
                }
            }

        return update;
    }


    /// <summary>
    /// The dictionary maps a cdID value to the amount to add. Each eligible achievement receives
    /// the amount for every key that appears in its cdID list. The filter into table2 leaves table
    /// unchanged, so the prerequisite lookup and the result both use the full group table.
    /// </summary>
    public static List<AS_AchievementDefine> getUpdateByCdID(int group, int type, Dictionary<int, int> id)
    {
        List<AS_AchievementDefine> table;
        List<AS_AchievementDefine> table2;
        List<AS_AchievementDefine> update;
        int index;

        update = new List<AS_AchievementDefine>();

        if(group == AS_AchievementType.GROUP_C)
            table = AS_AchievementsTable.instance.CharLimit.table;
        else if(group == AS_AchievementType.GROUP_E)
            table = AS_AchievementsTable.instance.achEvent.table;
        else
            table = AS_AchievementsTable.instance.normal.table;
        if(AS_AchievementsTable.instance.downLoadState)
            if(table != null) {

                if(group != AS_AchievementType.GROUP_E)
                    table2 = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if(x.curCount < x.cdCount || x.completedAt == 0)
                                return x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                    return y.id == x.depend && y.curCount >= y.cdCount;
                                });
                        return false;
                    });
                else {
                    DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
                    int week = (int) TimeNow.DayOfWeek;
                    table2 = table.FindAll(delegate (AS_AchievementDefine x) {
                        if(x.type == type)
                            if(x.curCount < x.cdCount || x.completedAt == 0)
                                if(x.depend <= 0 || table.Exists(delegate (AS_AchievementDefine y) {
                                    return y.id == x.depend && y.curCount >= y.cdCount;
                                }))
                                    if(x.week == -1 || x.week == week || x.week == 7)
                                        if(!x.random || AS_AchievementsTable.instance.DailyList.Exists(delegate(int z) {
                                            return z == x.id;
                                        }))
                                            return x.start <= TimeNow && TimeNow <= x.end;
                        return false;
                    });
                }
                // Results are merged by id and version, so an achievement that matches several
                // keys yields one record. Example: cdID {3,4}, stored 2, and the map {3:1, 4:2}
                // first creates a record with 3, then adds 2 to reach 5. Only the first addition
                // passes through the cdCount clamp.
                foreach(var cid in id) {
                    var table3 = table2.FindAll(x => { return x.cdID.Exists(y => { return y == cid.Key; }); });
                    if(table3 != null)
                        for(index = 0; index < table3.Count; ++index) {
                            var tmp = table3[index];
                            AS_AchievementDefine data = update.Find(x => { return x.id == tmp.id && x.version == tmp.version; });
                            if(data == null) {
                                data = new AS_AchievementDefine();
                                data.id = tmp.id;     // id
                                data.version = tmp.version;
                                data.curCount = tmp.curCount + cid.Value; // curCount;
                                data.week = tmp.week;
                                data.bingo = tmp.bingo;
                                if(data.curCount > tmp.cdCount)
                                    data.curCount = tmp.cdCount;

                                update.Add(data);
                            }
                            else {
                                data.curCount = data.curCount + cid.Value;
                            }
                        }
                }
            }

        return update;
    }

    /// <summary>
    /// For QUEST_LIST achievements, progress is the number of quests in cdID that CheckQuestClear
    /// reports as cleared. A record is emitted only when that number is higher than the stored
    /// progress.
    /// </summary>
    public static List<AS_AchievementDefine> getUpdateQuestComplete()
    {
        List<AS_AchievementDefine> update = new List<AS_AchievementDefine>();
        AS_AchievementList[] all = new AS_AchievementList[] {
            AS_AchievementsTable.instance.normal,
            AS_AchievementsTable.instance.CharLimit,
            AS_AchievementsTable.instance.achEvent,
        };
        if(AS_AchievementsTable.instance.downLoadState) {
            // pr is built during the first iteration and reused for the later tables. It reads
            // all[i] through the captured loop variable, so each call checks prerequisites in the
            // table currently being scanned.
            Predicate<AS_AchievementDefine> pr = null;
            for(int i = 0; i < all.Length; i++) {
                var table = all[i].table.FindAll(pr ?? (pr = delegate (AS_AchievementDefine x) {
                    if(x.type == AS_AchievementType.QUEST_LIST)
                        if(x.curCount < x.cdCount || x.completedAt == 0)
                            return x.depend <= 0 || all[i].table.Exists(delegate (AS_AchievementDefine y) {
                                return y.id == x.depend && y.curCount >= y.cdCount;
                            });
                    return false;
                }));
                if(table != null) {
                    for(int j = 0; j < table.Count; j++) {
                        var temp = table[j];
                        var curCount = 0;
                        foreach(var item in temp.cdID) {
                            if(AS_GlobalData.Instance.CheckQuestClear(item))
                                curCount++;
                        }
                        // Example: four listed quests, three cleared, stored 2 and cdCount 4 gives
                        // a record with 3. A count equal to the stored one produces no record.
                        if(curCount > temp.curCount) {
                            if(curCount > temp.cdCount)
                                curCount = temp.cdCount;

                            AS_AchievementDefine data = new AS_AchievementDefine();
                            data.id = temp.id;     // id
                            data.version = temp.version;
                            data.week = temp.week;
                            data.bingo = temp.bingo;
                            // The comparison uses the new record's own curCount, not
                            // temp.curCount, which was already handled by the test above.
                            data.curCount = data.curCount < curCount ? curCount : data.curCount; // curCount;

                            update.Add(data);
                        }
                    }
                }
            }
        }
        return update;
    }

    /// <summary>
    /// For COMPLETE achievements, progress is the number of achievements listed in cdID that are
    /// finished in the same table. Unlike the other builders, this method applies no prerequisite,
    /// weekday or time-window filter to the COMPLETE entries.
    /// </summary>
    public static List<AS_AchievementDefine> getAllUpdateComplete()
    {
        List<AS_AchievementDefine> update = new List<AS_AchievementDefine>();
        AS_AchievementList[] all = new AS_AchievementList[] {
            AS_AchievementsTable.instance.normal,
            AS_AchievementsTable.instance.CharLimit,
            AS_AchievementsTable.instance.achEvent,
        };
        if(AS_AchievementsTable.instance.downLoadState) {
            for(int i = 0; i < all.Length; i++) {
                var tables = all[i].table.FindAll(delegate (AS_AchievementDefine x) {
                    return (x.type == AS_AchievementType.COMPLETE && (x.curCount < x.cdCount || x.completedAt == 0));
                });
                if(tables != null) {
                    for(int j = 0; j < tables.Count; j++) {
                        var temp = tables[j];
                        var curCount = 0;
                        foreach(var item in temp.cdID) {
                            // post starts as null for every item, so the ?? always builds a new
                            // predicate bound to the current item's id.
                            Predicate<AS_AchievementDefine> post = null;
                            var chtable = all[i].table.Find(post ?? (post = delegate (AS_AchievementDefine x) {
                                return x.id == item;
                            }));
                            if(chtable != null) {
                                if(chtable.curCount >= chtable.cdCount) {
                                    // A week of 0 or more counts every finished listed
                                    // achievement. A negative week counts one only when its
                                    // start-to-end window lies inside this achievement's own
                                    // window.
                                    if(temp.week >= 0)
                                    {
                                        curCount++;
                                    }
                                    else
                                    {
                                        if(chtable.start >= temp.start && chtable.end <= temp.end) {
                                            curCount++;
                                        }
                                    }
                                }
                            }
                        }
                        // Example: five listed ids, four finished, stored 3 and cdCount 5 gives a
                        // record with 4. The count is capped at cdCount before the record is
                        // built.
                        if(curCount > temp.curCount) {
                            if(curCount > temp.cdCount)
                                curCount = temp.cdCount;

                            AS_AchievementDefine data = new AS_AchievementDefine();
                            data.id = temp.id;     // id
                            data.version = temp.version;
                            data.curCount = curCount;
                            data.week = temp.week;
                            data.bingo = temp.bingo;

                            update.Add(data);
                        }
                    }
                }
            }
        }
        return update;
    }
}
