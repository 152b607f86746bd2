/*
 * Menu subclass that adds nothing to the base Menu behaviour.
 */
using UnityEngine;

public class MenuJoin : Menu 
{

}
