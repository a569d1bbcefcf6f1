/*
 * A node in the citizen path graph; `CitizenController` reads its links and its spawn flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class CitizenWaypoint : MonoBehaviour
{
    public CitizenWaypoint ()
    {

    }

    public bool CanSpawn = false;
    public List<CitizenWaypoint> ConnectedWaypoints = new List<CitizenWaypoint>();
}
