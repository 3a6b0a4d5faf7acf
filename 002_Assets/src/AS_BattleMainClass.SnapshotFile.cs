/*
 * Restores a battle in progress from a snapshot file into this battle controller and into the
 * shared AS_GlobalData singleton. LoadSnapshotJSONFile reads the whole file and decrypts it
 * through AS_BattleProtect when isDecode is false. It parses the text with Boomlagoon.JSON and
 * passes the object on only when its timestamp equals AS_QuestPrediction.Instance.timestamp.
 * ParseSnapshotJSONObject walks the top-level keys, matching each name without regard to case. It
 * writes scalars straight into fields and rebuilds lists of skill, character, terrain, item and
 * drop records. The flags snapshotLoaded, snapshotSkipSectionInit and snapshotWait report the
 * outcome to the rest of the class.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass {

    /// <summary>
    /// Reads the file at path and, if it holds a snapshot for the current quest, applies it. When
    /// isDecode is false the text goes through AS_BattleProtect.DecryptRJ256 first; when true it is
    /// parsed as it stands. The result is reported only through fields: snapshotLoaded and
    /// snapshotSkipSectionInit become true on success, and snapshotWait is set to false once the
    /// attempt gets past opening the file.
    /// </summary>
    private void LoadSnapshotJSONFile(String path, bool isDecode) {
        // Logged as a warning, not as info, so every load attempt shows up at that log level
        // together with its path.
        AS_Log.Warning("Load snapshot file:"+path);

        StreamReader sr=null;
        try {
            // Only opening the file is guarded here. On failure the error goes to AS_Log and
            // DebugConsole, and the method returns at once, so snapshotWait, snapshotLoaded and
            // all battle state keep whatever values they had.
            sr = File.OpenText(path);
        } catch(Exception e) {
            AS_Log.Error("ERROR: Load file Fail:"+path);
            DebugConsole.Log("ERROR: Load file Fail:"+path);
            DebugConsole.Log("Exception:"+e.ToString());
            return;
        }

        // The whole file is read into one string because both the decrypted form and the raw form
        // may be parsed below.
        String dataString = sr.ReadToEnd();
        
        // The reader is released before decryption and parsing, so the file is not held open
        // during the slower steps.
        sr.Close();
        sr.Dispose();
        
        // Stays empty when no decryption is attempted. An empty result here sends parsing to the
        // raw text.
        String DecString=String.Empty;

        if(isDecode==false) {
            // AS_BattleProtect is configured through static setters and fields, so the key, IV, a
            // key size of 256 and a block size of 128 are set right before the call rather than
            // passed to it.
            AS_BattleProtect.SetKey(debug3);
            AS_BattleProtect.SetIV(debug4);

            AS_BattleProtect.keySize = 256;
            AS_BattleProtect.blockSize = 128;

            // Decryption works on the raw file text. Its result is used only if it is non-empty
            // and parses to an object.
            DecString = AS_BattleProtect.DecryptRJ256(dataString);
        }
        else {
            // With isDecode true the file is treated as plain JSON, so no decryption settings are
            // touched.
            DecString = dataString;
        }

        JSONObject jsonObject = null;

        // An empty decrypt result skips this first parse, leaving jsonObject null so that the
        // fallback below runs.
        if(DecString!=String.Empty) {
            jsonObject = JSONObject.Parse(DecString);
        }

        // Fallback: if the decrypted text produced no object, the raw text is parsed instead. A
        // plain-JSON file therefore still loads when isDecode is false, and a readable decrypted
        // result always takes priority.
        if(jsonObject==null) {
            jsonObject = JSONObject.Parse(dataString);
        }

        // Only a parsed object reaches the restore step. Anything else is logged below and treated
        // as no snapshot.
        if(jsonObject!=null) {
            try {
                // Set to false before restoring. If ParseSnapshotJSONObject throws partway, the
                // flag stays false even though some fields may already have been overwritten.
                snapshotLoaded = false;

                JSONValue value;

                //先確認timestamp要依任務不同
                value = jsonObject.GetValue("timestamp");
                
                // If the timestamp key is missing or is not a number, restoring is skipped without
                // any log, and snapshotLoaded stays false. The double is truncated to int before
                // comparing, so 1234.0 compares as 1234.
                if(value!=null && value.Type==JSONValueType.NUMBER) {
                    //跟目前任務不同，就拋棄不進行還原時間
                    if((int)value.Number==AS_QuestPrediction.Instance.timestamp) {
                        // Restores every recognised key. Both success flags are set only after
                        // this returns without throwing.
                        ParseSnapshotJSONObject(jsonObject);
                        snapshotLoaded = true;
                        // Set only on a successful restore, together with snapshotLoaded; a
                        // mismatch or an exception leaves it as it was.
                        snapshotSkipSectionInit = true;
                    }
                    else {
                        // A timestamp mismatch is caught before any field is parsed, so the battle
                        // state stays exactly as it was.
                        AS_Log.Error("Error : snapshot is not valid");
                    }
                }
            }
            catch(Exception e) {
                // Any exception thrown while restoring is logged with the path and then swallowed,
                // so the method still goes on to reset snapshotWait.
                AS_Log.Error("Exception : Fail to load save file : "+path+ "Exception:"+e.ToString());

            }

        }
        else {
            // Reached when neither the decrypted text nor the raw text parsed to an object.
            AS_Log.Error("ERROR: Fail to load save file: "+path);
        }
        
        // Set to false on every path past the file-open step, whether or not the snapshot was
        // applied.
        snapshotWait = false;
    }
    
    /// <summary>
    /// Copies one snapshot object into this controller, its snapshot record and
    /// AS_GlobalData.Instance. Keys are matched with String.Compare(a, b, true), which ignores
    /// case, so "turncount" and "TurnCount" reach the same branch, and keys with no branch are
    /// skipped. Numbers arrive as doubles and are cast to int, which truncates toward zero, so 2.7
    /// becomes 2. Most list keys clear their target first, so a value that is not an array leaves
    /// that list empty rather than stale.
    /// </summary>
    private void ParseSnapshotJSONObject(JSONObject jsonObject) {
        // Each top-level key writes to its own target, so at this level the order of keys in the
        // file does not change the result.
        foreach(KeyValuePair<String, JSONValue> pair in jsonObject) {
            if(String.Compare(pair.Key, "UID", true)==0) { 
                //uid
            }
            else if(String.Compare(pair.Key, "complete", true)==0) { 
                // complete and uploaded are stored as ints on the snapshot record, not turned into
                // booleans.
                snapshot.complete = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "uploaded", true)==0) { 
                snapshot.uploaded = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "questID", true)==0) {
                // The quest ID is copied onto the record without any check against the quest
                // currently running; only the timestamp was compared.
                snapshot.questID = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "timestamp", true)==0) {
                // The timestamp has already matched the current quest in LoadSnapshotJSONFile, so
                // this copies that same value onto the snapshot record.
                snapshot.timestamp = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "sectionIndex", true)==0) { 
                // sectionIndex goes to this controller's curBattleSectionIndex rather than to the
                // snapshot record.
                curBattleSectionIndex = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "curSide", true)==0) { 
                // The number is cast to int and then to the AS_Side enum. C# does not reject
                // values outside the enum's named members; they are kept as they are.
                curSide = (AS_Side)(int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "battleState", true)==0) {
                // Same int-to-enum cast, here for AS_BattleState.
                battleState = (AS_BattleState)(int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "turnCount", true)==0) { 
                // From here the counters go to the AS_GlobalData.Instance singleton, so any other
                // code that reads them sees the restored values.
                AS_GlobalData.Instance.turnCount = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "timePass", true)==0) {                
                // timePass keeps its fraction because it is cast to float instead of int, so 12.75
                // stays 12.75.
                AS_GlobalData.Instance.timePass = (float)pair.Value.Number;                                
            }
            else if(String.Compare(pair.Key, "continueCount", true)==0) { 
                // Counter values are restored as they were saved; nothing here checks their range.
                AS_GlobalData.Instance.continueCount = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "recordPlayerUID", true)==0) { 
                AS_GlobalData.Instance.recordPlayerUID = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "sectionTurnCount", true)==0) { 
                AS_GlobalData.Instance.sectionTurnCount = (int)pair.Value.Number;
            }            
            else if(String.Compare(pair.Key, "liveDefaultPlayerUID", true)==0) {
                AS_GlobalData.Instance.liveDefaultPlayerUID = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "curParty", true)==0) {
                AS_GlobalData.Instance.curParty = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "playerChecksum1", true)==0) {
                // Both checksums are copied as stored. Nothing in this method recomputes or
                // compares them.
                AS_GlobalData.Instance.playerChecksum1 = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "enemyChecksum1", true)==0) {
                AS_GlobalData.Instance.enemyChecksum1 = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "lastBossDamage", true)==0) {
                // lastBossDamage is a field of this controller, while bossDamage below goes to
                // AS_GlobalData.
                lastBossDamage = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "bossDamage", true)==0) {
                AS_GlobalData.Instance.bossDamage = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "party", true)==0) {
                
            }
            else if(String.Compare(pair.Key, "playerSkill", true)==0) {            
                // The player skill list is emptied before it is filled, so the snapshot replaces
                // it completely. A value that is not an array leaves it empty.
                snapshot.playerSkillList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    // The array is walked with a plain enumerator. Elements that are not objects
                    // are skipped without adding a record.
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            // Each object becomes a new AS_SkillSnapshot. Any field whose key is
                            // missing keeps the default of a new instance.
                            AS_SkillSnapshot skillSnapshot = new AS_SkillSnapshot();
                            
                            // Keys inside a skill object use the same case-insensitive matching,
                            // and unknown keys are skipped.
                            foreach(KeyValuePair<String, JSONValue> pair2 in jsonObject2) {
                                if(String.Compare(pair2.Key, "type", true)==0) {
                                    skillSnapshot.type = (int)pair2.Value.Number;                                    
                                }
                                else if(String.Compare(pair2.Key, "ID", true)==0) {
                                    skillSnapshot.ID = (int)pair2.Value.Number;                                    
                                }
                                else if(String.Compare(pair2.Key, "curTurn", true)==0) {
                                    skillSnapshot.curTurn = (int)pair2.Value.Number;                                    
                                }
                                else if(String.Compare(pair2.Key, "maxTurn", true)==0) {
                                    skillSnapshot.maxTurn = (int)pair2.Value.Number;                                    
                                }
                                else if(String.Compare(pair2.Key, "sourceSide", true)==0) {
                                    skillSnapshot.sourceSide = (int)pair2.Value.Number;                                    
                                }
                                else if(String.Compare(pair2.Key, "sourceSlot", true)==0) {
                                    skillSnapshot.sourceSlot = (int)pair2.Value.Number;                                    
                                }
                                else if(String.Compare(pair2.Key, "targetSlot", true)==0) {
                                    // Target slots are cleared and then appended in array order,
                                    // so [0, 2] gives targetSlot entries 0 and then 2.
                                    skillSnapshot.targetSlot.Clear();
                                    
                                    if(pair2.Value.Type==JSONValueType.ARRAY) {
                                        
                                        System.Collections.IEnumerator enumerator2 = pair2.Value.Array.GetEnumerator();
                                        
                                        while(enumerator2.MoveNext()) {
                                            skillSnapshot.targetSlot.Add((int)((JSONValue)enumerator2.Current).Number);
                                        }
                                    }
                                }
                            }
                            
                            // Records are appended in file order, so list positions follow the
                            // object elements of the JSON array.
                            snapshot.playerSkillList.Add(skillSnapshot);
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "enemySkill", true)==0) { 
                // enemySkill is read with the same per-skill keys as playerSkill, into
                // snapshot.enemySkillList. It is also cleared first, so it is empty when the value
                // is not an array.
                snapshot.enemySkillList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            // A new record for each enemy skill, so skills do not share target
                            // lists.
                            AS_SkillSnapshot skillSnapshot = new AS_SkillSnapshot();
                            
                            foreach(KeyValuePair<String, JSONValue> pair2 in jsonObject2) {
                                if(String.Compare(pair2.Key, "type", true)==0) {
                                    skillSnapshot.type = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "ID", true)==0) {
                                    skillSnapshot.ID = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "curTurn", true)==0) {
                                    skillSnapshot.curTurn = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "maxTurn", true)==0) {
                                    skillSnapshot.maxTurn = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "sourceSide", true)==0) {
                                    skillSnapshot.sourceSide = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "sourceSlot", true)==0) {
                                    skillSnapshot.sourceSlot = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "targetSlot", true)==0) {
                                    // Cleared first, so if targetSlot appears more than once, only
                                    // the last array counts.
                                    skillSnapshot.targetSlot.Clear();
                                    
                                    if(pair2.Value.Type==JSONValueType.ARRAY) {
                                        
                                        System.Collections.IEnumerator enumerator2 = pair2.Value.Array.GetEnumerator();
                                        
                                        while(enumerator2.MoveNext()) {
                                            skillSnapshot.targetSlot.Add((int)((JSONValue)enumerator2.Current).Number);
                                        }
                                    }
                                }
                            }
                            
                            // Appended in file order, so the positions match the object elements
                            // of the enemySkill array.
                            snapshot.enemySkillList.Add(skillSnapshot);
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "assist", true)==0) { 
                // The assist data is written onto the existing AS_GlobalData.Instance.curAssist.
                // Keys missing from the object leave the current assist values as they were. A
                // value that is not an object changes nothing.
                if(pair.Value.Type==JSONValueType.OBJECT) {
                    JSONObject jsonObject2 = pair.Value.Obj;
                    
                    foreach(KeyValuePair<String, JSONValue> pair2 in jsonObject2) {
                        if(String.Compare(pair2.Key, "friend", true)==0) {
                            // Any nonzero number counts as true: 1 or 2 gives true, and 0 gives
                            // false.
                            AS_GlobalData.Instance.curAssist.friend = pair2.Value.Number==0?false:true;
                        }
                        else if(String.Compare(pair2.Key, "UID", true)==0) { 
                            // The UID goes into curAssist.data, next to leaderChar.
                            AS_GlobalData.Instance.curAssist.data.UID = (int)pair2.Value.Number;
                        }
                        else if(String.Compare(pair2.Key, "leaderChar", true)==0) { 
                            if(pair2.Value.Type==JSONValueType.OBJECT) {
                                // ParseCharDataJSONObject receives the existing leaderChar as its
                                // target, rather than a new object being created here.
                                AS_GlobalData.Instance.ParseCharDataJSONObject(pair2.Value.Obj, AS_GlobalData.Instance.curAssist.data.leaderChar);
                            }
                            else {
                                // A value that is not an object, such as null, resets the leader
                                // instead of leaving old data behind.
                                AS_GlobalData.Instance.curAssist.data.leaderChar.Reset();
                            }
                        }
                        else if(String.Compare(pair2.Key, "leaderChar2", true)==0) { 
                            if(pair2.Value.Type==JSONValueType.OBJECT) {
                                // leaderChar2 sits on curAssist itself, not on curAssist.data as
                                // leaderChar does.
                                AS_GlobalData.Instance.ParseCharDataJSONObject(pair2.Value.Obj, AS_GlobalData.Instance.curAssist.leaderChar2);
                            }
                            else {
                                AS_GlobalData.Instance.curAssist.leaderChar2.Reset();
                            }
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "team", true)==0) { 
                // team rebuilds snapshot.charList from scratch, with one AS_CharSnapshot per
                // object element. Elements that are not objects are skipped.
                snapshot.charList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            // A new record for each member. Fields absent from the JSON keep the
                            // defaults of a new instance.
                            AS_CharSnapshot charSnapshot = new AS_CharSnapshot();
                            
                            foreach(KeyValuePair<String, JSONValue> pair2 in jsonObject2) {
                                if(String.Compare(pair2.Key, "charID", true)==0) {
                                    charSnapshot.charID = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "level", true)==0) {
                                    charSnapshot.level = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "isLeader", true)==0) {
                                    // isLeader and isAssist use the same rule: a nonzero number
                                    // means true.
                                    charSnapshot.isLeader = pair2.Value.Number==0?false:true;
                                }
                                else if(String.Compare(pair2.Key, "isAssist", true)==0) {
                                    charSnapshot.isAssist = pair2.Value.Number==0?false:true;
                                }
                                else if(String.Compare(pair2.Key, "slot", true)==0) {
                                    charSnapshot.slot = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "UID", true)==0) {
                                    charSnapshot.UID = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "MaxHP", true)==0) {
                                    // MaxHP and HP are stored separately, as saved. Nothing here
                                    // clamps HP to MaxHP.
                                    charSnapshot.MaxHP = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "HP", true)==0) {
                                    charSnapshot.HP = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "SP", true)==0) {
                                    charSnapshot.SP = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "charge", true)==0) {
                                    // The JSON key is charge, but the value is stored as an int in
                                    // isCharge rather than turned into a boolean.
                                    charSnapshot.isCharge = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "normalAction", true)==0) {
                                    charSnapshot.normalAction = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "normalSkill", true)==0) {
                                    charSnapshot.normalSkill = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "mode", true)==0) {
                                    charSnapshot.mode = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "barrier", true)==0) {
                                    charSnapshot.barrier = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "barrierEffect", true)==0) {
                                    charSnapshot.barrierEffect = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "motherCharID", true)==0) {
                                    // motherCharID, aliveTurn and accumulatedPoison are plain
                                    // ints, copied as saved.
                                    charSnapshot.motherCharID = (int)pair2.Value.Number;
                                }                                
                                else if(String.Compare(pair2.Key, "aliveTurn", true)==0) {
                                    charSnapshot.aliveTurn = (int)pair2.Value.Number;
                                }                                                                                                
                                else if(String.Compare(pair2.Key, "accumulatedPoison", true)==0) {
                                    charSnapshot.accumulatedPoison = (int)pair2.Value.Number;
                                }                                
                                //usage restriction of limit break mode (Ｌ突変身使用制限)
                                else if(String.Compare(pair2.Key, "limitBuffState", true)==0) {
                                    // The value arrives as a double, so a 64-bit flag set is exact
                                    // only up to 2^53. The cast to UInt64 then drops any fraction.
                                    charSnapshot.limitBuffState = (UInt64)pair2.Value.Number;
                                }
                                //Ｌ突抵触状態可發動回數(Max)
                                else if(String.Compare(pair2.Key, "limitBuffStateMaxCount", true)==0) {
                                    charSnapshot.limitBuffStateMaxCount = (int)pair2.Value.Number;
                                }
                                //Ｌ突抵触状態可發動回數(Now)
                                else if(String.Compare(pair2.Key, "limitBuffStateCurCount", true)==0) {
                                    charSnapshot.limitBuffStateCurCount = (int)pair2.Value.Number;
                                }
                                //Sync能力(同調能力)
                                else if(String.Compare(pair2.Key, "haveSyncRateAbility", true)==0) {
                                    // Read through Boolean rather than through the nonzero-is-true
                                    // rule used for isLeader, so the stored JSON value is taken as
                                    // a boolean.
                                    charSnapshot.haveSyncRateAbility = pair2.Value.Boolean;
                                }
                                //ability date list (能力データ)
                                else if(String.Compare(pair2.Key, "ability", true)==0) {
                                    // The ability list is cleared and then refilled with one ID
                                    // per array element, in array order.
                                    charSnapshot.weaponabilityList.Clear();
                                    
                                    System.Collections.IEnumerator enumerator3 = pair2.Value.Array.GetEnumerator();
                                    
                                    while(enumerator3.MoveNext()) {
                                        int weaponabilityID = (int)((JSONValue)enumerator3.Current).Number;
                                        charSnapshot.weaponabilityList.Add(weaponabilityID);
                                    }
                                }
                            }
                            
                            // Appended in file order, so charList positions follow the team array.
                            snapshot.charList.Add(charSnapshot);
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "enemy", true)==0) { 
                // enemy rebuilds snapshot.enemyList. It shares most per-character keys with team,
                // has no isLeader, isAssist or UID, and adds the action-record and per-turn action
                // keys.
                snapshot.enemyList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            // A new record for each enemy. Keys the enemy branch does not handle
                            // keep their defaults.
                            AS_CharSnapshot charSnapshot = new AS_CharSnapshot();
                            
                            foreach(KeyValuePair<String, JSONValue> pair2 in jsonObject2) {
                                if(String.Compare(pair2.Key, "charID", true)==0) {
                                    charSnapshot.charID = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "level", true)==0) {
                                    charSnapshot.level = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "slot", true)==0) {
                                    charSnapshot.slot = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "MaxHP", true)==0) {
                                    charSnapshot.MaxHP = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "HP", true)==0) {
                                    charSnapshot.HP = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "SP", true)==0) {
                                    charSnapshot.SP = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "charge", true)==0) {
                                    // As for team members, charge is stored as an int in isCharge.
                                    charSnapshot.isCharge = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "normalAction", true)==0) {
                                    charSnapshot.normalAction = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "normalSkill", true)==0) {
                                    charSnapshot.normalSkill = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "mode", true)==0) {
                                    charSnapshot.mode = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "barrier", true)==0) {
                                    charSnapshot.barrier = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "barrierEffect", true)==0) {
                                    charSnapshot.barrierEffect = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "motherCharID", true)==0) {
                                    charSnapshot.motherCharID = (int)pair2.Value.Number;
                                }                                
                                else if(String.Compare(pair2.Key, "aliveTurn", true)==0) {
                                    charSnapshot.aliveTurn = (int)pair2.Value.Number;
                                }                                                                
                                //毒累積(毒過剩回復/ドクターフォルサ)
                                else if(String.Compare(pair2.Key, "accumulatedPoison", true)==0) {
                                    charSnapshot.accumulatedPoison = (int)pair2.Value.Number;
                                }                                                                
                                //usage restriction of limit break mode (Ｌ突変身使用制限)
                                else if(String.Compare(pair2.Key, "limitBuffState", true)==0) {
                                    // Same double-to-UInt64 path as for team members, so flag
                                    // values are exact only up to 2^53.
                                    charSnapshot.limitBuffState = (UInt64)pair2.Value.Number;
                                }
                                //Ｌ突抵触状態可發動回數(Max)
                                else if(String.Compare(pair2.Key, "limitBuffStateMaxCount", true)==0) {
                                    charSnapshot.limitBuffStateMaxCount = (int)pair2.Value.Number;
                                }
                                //Ｌ突抵触状態可發動回數(Now)
                                else if(String.Compare(pair2.Key, "limitBuffStateCurCount", true)==0) {
                                    charSnapshot.limitBuffStateCurCount = (int)pair2.Value.Number;
                                }
                                //action record (行動の記録)
                                else if(String.Compare(pair2.Key, "actionRecordSize", true)==0) {
                                    // Each time this key appears, actionRecordArray is replaced by
                                    // a new array of that length. A size of 3 gives three empty
                                    // entries, and a size of 0 gives an empty array. Any array
                                    // already on charSnapshot is dropped, so the position of this
                                    // key relative to actionRecordArray inside the object matters.
                                    charSnapshot.actionRecordSize = (int)pair2.Value.Number;
                                    charSnapshot.actionRecordArray = new AS_ActionRecord[charSnapshot.actionRecordSize];
                                }
                                else if(String.Compare(pair2.Key, "actionRecordArray", true)==0) { 
                                    if(pair2.Value.Type==JSONValueType.ARRAY) {
                                        // ParseActionRecordArray receives the whole JSON array and
                                        // the record being built. A value that is not an array
                                        // skips it.
                                        this.ParseActionRecordArray(pair2.Value.Array, charSnapshot);
                                    }
                                }
                                //The number of times Enemy can act at one Turn (Enemyが1Turn中に行動できる回数)
                                else if(String.Compare(pair2.Key, "turnActionCount", true)==0) {
                                    // turnActionCount and turnActionMax are copied as saved;
                                    // nothing here compares one with the other.
                                    charSnapshot.turnActionCount = (int)pair2.Value.Number;
                                }
                                //最大の行動回数
                                else if(String.Compare(pair2.Key, "turnActionMax", true)==0) {
                                    charSnapshot.turnActionMax = (int)pair2.Value.Number;
                                }
                                //The next action of the Enemy (次のEnemyの行動)
                                else if(String.Compare(pair2.Key, "nextMove", true)==0) {
                                    charSnapshot.nextMove = (int)pair2.Value.Number;
                                }
                                //Sync能力(同調能力)
                                else if(String.Compare(pair2.Key, "haveSyncRateAbility", true)==0) {
                                    // Read through Boolean, the same as for team members.
                                    charSnapshot.haveSyncRateAbility = pair2.Value.Boolean;
                                }
                                //ability date list (能力データ)
                                else if(String.Compare(pair2.Key, "ability", true)==0) {
                                    // Cleared and refilled in array order, as for team members.
                                    charSnapshot.weaponabilityList.Clear();
                                    
                                    System.Collections.IEnumerator enumerator3 = pair2.Value.Array.GetEnumerator();
                                    
                                    while(enumerator3.MoveNext()) {
                                        int weaponabilityID = (int)((JSONValue)enumerator3.Current).Number;
                                        charSnapshot.weaponabilityList.Add(weaponabilityID);
                                    }
                                }
                            }
                            
                            // Appended in file order, so enemyList positions follow the enemy
                            // array.
                            snapshot.enemyList.Add(charSnapshot);
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "playerTerrainStateLauncher", true)==0) { 
                // The player launcher list is rebuilt on each load. Each entry carries only an id
                // and a coolDownCounter.
                snapshot.playerTerrainStateLauncherList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            AS_TerrainStateLauncherSnapshot terrainStateLauncherSnapshot = new AS_TerrainStateLauncherSnapshot();
                            
                            foreach(KeyValuePair<String, JSONValue> pair2 in jsonObject2) {
                                // The key is written in lower case, but case-insensitive matching
                                // also accepts ID or Id.
                                if(String.Compare(pair2.Key, "id", true)==0) {
                                    terrainStateLauncherSnapshot.ID = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "coolDownCounter", true)==0) {
                                    terrainStateLauncherSnapshot.coolDownCounter = (int)pair2.Value.Number;
                                }
                            }
                            
                            // Appended in array order; elements that are not objects add nothing.
                            snapshot.playerTerrainStateLauncherList.Add(terrainStateLauncherSnapshot);
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "playerTerrainState", true)==0) { 
                // Unlike the lists above, this writes into fixed slots of
                // playerTerrainStateInstanceArray instead of clearing and appending. Slots that
                // are not listed keep what they already held.
                if(pair.Value.Type==JSONValueType.ARRAY) {
                
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            // The defaults of 0 mean that an entry without a slot key targets slot
                            // 0, and an entry without an id clears its slot.
                            int slot = 0;
                            int ID   = 0;
                            int curTurn = 0;
                            
                            foreach(KeyValuePair<String, JSONValue> pair2 in jsonObject2) {
                                if(String.Compare(pair2.Key, "slot", true)==0) {
                                    slot = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "id", true)==0) {
                                    ID = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "curTurn", true)==0) {
                                    curTurn = (int)pair2.Value.Number;
                                }
                            }
                            
                            // A nonzero id creates a new AS_TerrainStateInstance in that slot and
                            // sets its turn counter. {slot:1, id:12, curTurn:3} puts instance 12
                            // with curTurn 3 in slot 1.
                            if(ID!=0) {
                                playerTerrainStateInstanceArray[slot] = new AS_TerrainStateInstance(ID);
                                playerTerrainStateInstanceArray[slot].curTurn = curTurn;
                            }
                            else {
                                // An id of 0 empties the slot, so a snapshot can remove a state
                                // that the live battle still holds.
                                playerTerrainStateInstanceArray[slot] = null;
                            }
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "enemyTerrainState", true)==0) { 
                // Works like playerTerrainState, but on enemyTerrainStateInstanceArray.
                if(pair.Value.Type==JSONValueType.ARRAY) {
                
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            int slot = 0;
                            int ID   = 0;
                            int curTurn = 0;
                            
                            foreach(KeyValuePair<String, JSONValue> pair2 in jsonObject2) {
                                if(String.Compare(pair2.Key, "slot", true)==0) {
                                    slot = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "id", true)==0) {
                                    ID = (int)pair2.Value.Number;
                                }
                                else if(String.Compare(pair2.Key, "curTurn", true)==0) {
                                    curTurn = (int)pair2.Value.Number;
                                }
                            }
                            
                            // The same nonzero-id rule as for the player side: create and set the
                            // turn, or set the slot to null.
                            if(ID!=0) {
                                enemyTerrainStateInstanceArray[slot] = new AS_TerrainStateInstance(ID);
                                enemyTerrainStateInstanceArray[slot].curTurn = curTurn;
                            }
                            else {
                                enemyTerrainStateInstanceArray[slot] = null;
                            }
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "itemCarry", true)==0) { 
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    // count indexes into the fixed itemCarry array and moves forward only for
                    // object elements.
                    int count=0;
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;

                            // Both fields are fetched directly by key rather than found by
                            // iterating the pairs.
                            itemCarry[count].itemID = (int)jsonObject2["itemID"].Number;
                            itemCarry[count].count = (int)jsonObject2["count"].Number;
                            
                            ++count;
                            
                            // Stops after AS_Define.MAX_BATTLE_ITEM_LIST entries, so further
                            // entries are ignored. The array is not reset, so entries past the
                            // last one read keep their previous contents.
                            if(count >= AS_Define.MAX_BATTLE_ITEM_LIST) {
                                break;
                            }
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "itemUsed", true)==0) { 
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    // itemUsed takes every element as a number, whatever its type, and fills
                    // itemUsed from index 0.
                    int count=0;
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        itemUsed[count] = (int)((JSONValue)enumerator.Current).Number;
                        
                        ++count;
                        
                        // The same cap as itemCarry. If the limit were 5, a sixth number would be
                        // ignored.
                        if(count >= AS_Define.MAX_BATTLE_ITEM_LIST) {
                            break;
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "rewardMoney", true)==0) { 
                // The three reward amounts go into battleReward, keyed by AS_RewardType.
                battleReward[AS_RewardType.MONEY] = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "rewardSoul", true)==0) { 
                battleReward[AS_RewardType.SOUL] = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "rewardExp", true)==0) { 
                battleReward[AS_RewardType.EXP] = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "eggGet", true)==0) { 
                // eggGet, coinGet and exTicketGet are plain int counters on this controller,
                // overwritten outright.
                eggGet = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "coinGet", true)==0) { 
                coinGet = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "exTicketGet", true)==0) { 
                exTicketGet = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "typeEggGet", true)==0) { 
                // typeEggGet is cleared and then rebuilt as numbers in array order; a value that
                // is not an array leaves it empty.
                typeEggGet.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        typeEggGet.Add((int)((JSONValue)enumerator.Current).Number);
                    }
                }
            }
            else if(String.Compare(pair.Key, "eggDrop", true)==0) { 
                // eggDropList is rebuilt, with each object element becoming one AS_EggDrop.
                eggDropList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            AS_EggDrop eggDrop;

                            eggDrop = new AS_EggDrop();
                            
                            // These four fields are fetched by name through the indexer instead of
                            // by walking the object's pairs.
                            eggDrop.UID = (int)jsonObject2["UID"].Number;
                            eggDrop.eggID = (int)jsonObject2["eggID"].Number;
                            eggDrop.eggLevel = (int)jsonObject2["eggLevel"].Number;
                            eggDrop.eggSync = (int)jsonObject2["eggSync"].Number;
                            
                            eggDropList.Add(eggDrop);
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "itemDrop", true)==0) { 
                // itemDropList is rebuilt, with one AS_ItemData per object element and its itemID
                // and count fetched by key.
                itemDropList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        if(((JSONValue)enumerator.Current).Type==JSONValueType.OBJECT) {
                            JSONObject jsonObject2 = ((JSONValue)enumerator.Current).Obj;
                            
                            AS_ItemData itemDrop;
                            
                            itemDrop = new AS_ItemData();

                            itemDrop.itemID = (int)jsonObject2["itemID"].Number;
                            itemDrop.count = (int)jsonObject2["count"].Number;
                            
                            itemDropList.Add(itemDrop);
                        }
                    }
                }
            }
            else if(String.Compare(pair.Key, "overkillSuccess", true)==0) { 
                // overkillSuccessList is rebuilt from an array of numbers, in order.
                overkillSuccessList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        overkillSuccessList.Add((int)((JSONValue)enumerator.Current).Number);
                    }
                }
            }
            else if(String.Compare(pair.Key, "deadDropSuccess", true)==0) { 
                // deadDropSuccessList works the same way, and is left empty when the value is not
                // an array.
                deadDropSuccessList.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        deadDropSuccessList.Add((int)((JSONValue)enumerator.Current).Number);
                    }
                }
            }
            else if(String.Compare(pair.Key, "checkNumber2", true)==0) { 
                // checkNumber2 to checkNumber4 are lists on AS_GlobalData. Each is cleared and
                // then refilled in array order, so a value that is not an array leaves it empty.
                AS_GlobalData.Instance.checkNumber2.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        AS_GlobalData.Instance.checkNumber2.Add((int)((JSONValue)enumerator.Current).Number);
                    }
                }
            }
            else if(String.Compare(pair.Key, "checkNumber3", true)==0) { 
                AS_GlobalData.Instance.checkNumber3.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        AS_GlobalData.Instance.checkNumber3.Add((int)((JSONValue)enumerator.Current).Number);
                    }
                }
            }
            else if(String.Compare(pair.Key, "checkNumber4", true)==0) { 
                
                AS_GlobalData.Instance.checkNumber4.Clear();
                
                if(pair.Value.Type==JSONValueType.ARRAY) {
                    
                    System.Collections.IEnumerator enumerator = pair.Value.Array.GetEnumerator();
                    
                    while(enumerator.MoveNext()) {
                        AS_GlobalData.Instance.checkNumber4.Add((int)((JSONValue)enumerator.Current).Number);
                    }
                }
            }
            else if(String.Compare(pair.Key, "dc1", true)==0) { 
                // dc1 to dc3 are stored as ints on AS_GlobalData, truncated from the JSON number.
                AS_GlobalData.Instance.dc1 = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "dc2", true)==0) { 
                AS_GlobalData.Instance.dc2 = (int)pair.Value.Number;
            }
            else if(String.Compare(pair.Key, "dc3", true)==0) { 
                AS_GlobalData.Instance.dc3 = (int)pair.Value.Number;
            }
        }
    }
}
