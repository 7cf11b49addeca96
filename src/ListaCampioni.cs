/*
 * Holds a list of Campioni; the constructor leaves that list null.
 */
using System.Collections.Generic;

public class ListaCampioni
{

    public List<Campioni> listaCampioni { get; set; }

    public ListaCampioni()
    {
    }
}
