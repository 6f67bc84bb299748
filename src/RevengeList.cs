/*
 * Revenge entries kept as raw strings whose first '|' part is a user id. The list is built from a
 * JSON array or from an existing list, and can be searched by user id with optional removal of the
 * match.
 */
using System.Collections.Generic;
using LitJson;

public class RevengeList
{
    public List<string> raw;

    public RevengeList(JsonData data)
    {
        raw = new List<string>();
        
        // Each element is cast to string, so a non-string element throws.
        for (int i = 0; i < data.Count; i++)
        {
            raw.Add((string) data[i]);
        }
    }
    
    public RevengeList(List<string> raw)
    {
        // Keeps the given list itself, so later changes to it are seen here.
        this.raw = raw;
    }


    public bool isUserInList(string userId)
    {
        return isUserInList(userId, false);
    }

    public bool isUserInList(string userId, bool remove)
    {
        if (raw != null)
        {
            for (int i=0; i<raw.Count; i++)
            {
                string rvngRaw = raw[i];
                string[] arr = rvngRaw.Split('|');
                // An entry with no '|' still matches when the whole string equals userId.
                if (arr[0] == userId)
                {
                    if (remove)
                    {
                        // Only the first match is removed. Returning right after means the shifted
                        // indexes never matter.
                        raw.RemoveAt(i);
                    }

                    return true;
                }
            }
        }

        return false;
    }
}
