/*
 * Holds a board piece's grid position, type and level, converts it to and from the Item save
 * record, and maps type and level to score and resource amounts through fixed tables. Pieces are
 * placed with Assign or FromData, rolled with setRandom and compared with IsSameType; the
 * AddItemText overloads display the score they return. Any type or level a table lacks yields 0.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ItemScript : MonoBehaviour
{
    public int Column { get; set; }
    public int Row { get; set; }

    public Data.Types Type { get; set; }

    public int Level { get; set; }

    public GameObject prefSmoke;
    public GameObject Add;
    public GameObject Group;

    /// <summary>
    /// Type is stored as its integer value and FromData casts it back, so the four fields
    /// round-trip unchanged.
    /// </summary>
    public Item ToData()
    {
        return new Item { row = Row, colum = Column, type = (int)Type, level = Level };
    }

    public void FromData(Item item)
    {
        Row = item.row;
        Column = item.colum;
        Type = (Data.Types)item.type;
        Level = item.level;
    }

    /// <summary>
    /// Pieces match only when both type and level are equal; a null argument throws rather than
    /// returning false.
    /// </summary>
    public bool IsSameType(ItemScript other)
    {
        if (other == null)
            throw new UnityException("other");
        return this.Type == other.Type && this.Level == other.Level;
    }

    public void Assign(Data.Types _type, int _level, int _col, int _row)
    {
        Column = _col;
        Row = _row;
        Type = _type;
        Level = _level;
    }

    /// <summary>
    /// Smoke is spawned at the piece, offset 0.2 on z, and removed after 0.8 seconds; the label
    /// shows the single-piece score.
    /// </summary>
    public int AddItemText()
    {
        GameObject objSmoke = Instantiate(prefSmoke, new Vector3(transform.position.x, transform.position.y, gameObject.transform.position.z + 0.2f), Quaternion.identity);
        int points = PointAddItem();
        Add.GetComponent<Text>().text = "" + points;
        Add.GetComponent<Animator>().SetBool("Show", true);
        Destroy(objSmoke, 0.8f);
        return points;
    }

    /// <summary>
    /// This overload shows the count-based score on the Group label instead and spawns no smoke.
    /// </summary>
    public int AddItemText(int count)
    {
        int points = PointAddItem(count);
        Group.GetComponent<Text>().text = "" + points;
        Group.GetComponent<Animator>().SetBool("show", true);
        return points;
    }

    /// <summary>
    /// Only Wood and Stone of levels 3 to 6 give an amount: for example, Wood level 5 gives 6 and
    /// Stone level 4 gives 3.
    /// </summary>
    public int AddCoinOrWood()
    {
        if (Type == Data.Types.Wood)
        {
            switch (Level)
            {
                case 3: return 2;
                case 4: return 4;
                case 5: return 6;
                case 6: return 8;
            }
        }

        else if (Type == Data.Types.Stone)
        {
            switch (Level)
            {
                case 3: return 1;
                case 4: return 3;
                case 5: return 5;
                case 6: return 7;
            }
        }
        return 0;
    }

    /// <summary>
    /// The score grows with the square of count: Wood level 2 with count 3 gives 3 * 3 * 20 = 180.
    /// Levels outside 0 to 5 give 0.
    /// </summary>
    public int PointAddItem(int count)
    {
        if (Type == Data.Types.Wood)
        {
            switch (Level)
            {
                case 0: return (count * count) * 10;
                case 1: return (count * count) * 15;
                case 2: return (count * count) * 20;
                case 3: return (count * count) * 25;
                case 4: return (count * count) * 30;
                case 5: return (count * count) * 35;
            }
        }

        else if (Type == Data.Types.Stone)
        {
            switch (Level)
            {
                case 0: return (count * count) * 15;
                case 1: return (count * count) * 20;
                case 2: return (count * count) * 25;
                case 3: return (count * count) * 30;
                case 4: return (count * count) * 35;
                case 5: return (count * count) * 40;
            }
        }
        return 0;
    }

    /// <summary>
    /// Covers levels 0 to 3 only; at each of them Stone is worth 5 more than Wood.
    /// </summary>
    public int PointAddItem()
    {
        if(Type == Data.Types.Wood)
        {
            switch (Level)
            {
                case 0: return 5;
                case 1: return 10;
                case 2: return 15;
                case 3: return 20;
            }
        }

        else if (Type == Data.Types.Stone)
        {
            switch (Level)
            {
                case 0: return 10;
                case 1: return 15;
                case 2: return 20;
                case 3: return 25;
            }
        }
        return 0;
    }

    public void SetEmpty()
    {
        Type = Data.Types.Empty;
    }

    /// <summary>
    /// This overload takes row first, while the four-argument Assign takes column before row.
    /// </summary>
    public void Assign(int _row, int _col)
    {
        Column = _col;
        Row = _row;
    }

    public void setRandom()
    {
        Type = (Data.Types)Mathf.RoundToInt(Utils.Choose(new float[] { 65f, 15f, 15f, 10f }));

        switch (Type)
        {
            case Data.Types.Empty:
                Level = 0;
                break;
            case Data.Types.Wood:
                // The int Random.Range excludes its upper bound, so Wood and Stone get levels 0 to
                // 2 and Item 0 to 3; any other type keeps its previous Level.
                Level = UnityEngine.Random.Range(0, 3);
                break;
            case Data.Types.Stone:
                Level = UnityEngine.Random.Range(0, 3);
                break;
            case Data.Types.Item:
                Level = UnityEngine.Random.Range(0, 4);
                break;
            default:
                break;
        }
    }
}
