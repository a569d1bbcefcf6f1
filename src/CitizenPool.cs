/*
 * A fixed pool of citizens, with exactly one instance per prefab made at `Start`. The pool never
 * grows, so `GetRandomCitizen` returns null once every instance is in use. Each citizen lives in
 * `_available` or `_inUse`, and `ResetCitizen` parks it and hides it whenever it enters
 * `_available`.
 */
using System.Collections.Generic;
using UnityEngine;

public class CitizenPool : Singleton<CitizenPool>
{
    public CitizenPool ()
    {

    }

    public List<Citizen> Prefabs = new List<Citizen>();
    public Vector3 CitizensScale = new Vector3(0.3f, 0.3f, 0.3f);

    private List<Citizen> _available = new List<Citizen>();
    private List<Citizen> _inUse = new List<Citizen>();
    
    void Start ()
    {
        InitCitizens();        
    }
    
    public void InitCitizens()
    {
        foreach (var c in Prefabs)
        {
            _available.Add(InitCitizen(c));
        }
    }

    private Citizen InitCitizen(Citizen c)
    {
        var citizenObj = Instantiate(c.gameObject);
        var citizenScript = citizenObj.GetComponent<Citizen>();

        citizenScript.CitizenTransform.SetParent(transform);
        ResetCitizen(citizenScript);
        return citizenScript;
    }

	public Citizen GetRandomCitizen()
	{
	    // Returns null when the pool is empty.
	    if (_available.Count <= 0)
	    {
	        return null;
	    }

		var randomIndex = Random.Range(0, _available.Count);
        var citizen = _available[randomIndex];
	    _inUse.Add(citizen);
	    _available.RemoveAt(randomIndex);

	    citizen.gameObject.SetActive(true);
		return citizen;
	}

    public void ReleaseCitizen(Citizen citizen)
    {
        // No in-use check is made here; `CitizenController.ReleaseCitizen` does that check.
        ResetCitizen(citizen);

        _available.Add(citizen);
        _inUse.Remove(citizen);
    }

    public void ReleaseAll()
    {
        // Copies the list first, because `ReleaseCitizen` removes from `_inUse` while the loop
        // runs.
        var inUseArr = _inUse.ToArray();
        for (var i = 0; i < inUseArr.Length; i++)
        {
            ReleaseCitizen(inUseArr[i]);
        }
    }

    public bool IsInUse(Citizen citizen)
    {
        return _inUse.Contains(citizen);
    }

    private void ResetCitizen(Citizen script)
    {
        // Parks the citizen 2000 units to the side, hides it and turns off its collider. This
        // needs a `BoxCollider` on the citizen.
        script.CitizenTransform.localPosition = new Vector3(2000, 0, 0);
        script.CitizenTransform.localScale = CitizensScale;
        script.gameObject.SetActive(false);
        script.GetComponent<BoxCollider>().enabled = false;
        script.Reset();
    }
}
