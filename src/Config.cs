/*
 * Loads admin emails and two review flags from the remote Parse config into static fields.
 * `IsAdmin` then compares the current player's stored email against that list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Parse;

public class Config : MonoBehaviour
{
    public static List<String> AdminEmails;
    public static bool AppleReview;
    public static bool WaitForAdminCheck;

    public static bool IsLoaded = false;

    // Use this for initialization
    void Start()
    {
        LoadConfig();
    }

    public static void LoadConfig()
    {
        ParseConfig.GetAsync().ContinueWith(OnConfigLoaded);
    }

    public static void OnConfigLoaded(Task<ParseConfig> task)
    {
        // A failed load still sets empty defaults, so `IsAdmin` works, but `IsLoaded` stays false.
        if (task.IsFaulted)
        {
            Debug.Log(task.Exception);

            AdminEmails = new List<String>();
            AppleReview = false;
            WaitForAdminCheck = false;
        } else {
            var config = task.Result;

            AdminEmails = new List<String>();
            List<object> admins = new List<object>();
            config.TryGetValue<List<object>>("AdminEmails", out admins);
            // A missing key leaves `admins` null, which the null check allows for.
            for (int i = 0; admins != null && i < admins.Count; i++)
            {
                AdminEmails.Add(admins[i].ToString());
            }

            AppleReview = false;
            config.TryGetValue<bool>("AppleReview", out AppleReview);
            WaitForAdminCheck = false;
            config.TryGetValue<bool>("WaitForAdminCheck", out WaitForAdminCheck);

            IsLoaded = true; 
        } 
    }

    public static bool IsAdmin(String email)
    {
        // Needs `OnConfigLoaded` to have run first, or `AdminEmails` is null.
        for (int i = 0; i < AdminEmails.Count; i++)
        {
            if (email == AdminEmails[i])
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsAdmin()
    {
        // Gives false until the user's data has loaded.
        if (!ParseManager.user.isDataLoaded)
        {
            return false;
        }
        string email =  ParseManager.user.GetData<string>("playerEmail");
        return IsAdmin(email);
    }
}
