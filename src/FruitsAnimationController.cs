/*
 * Plays a fruit gain or loss animation. It writes the signed amount in a colored text, spawns a
 * few fruit prefabs and sizes their count by the amount. For a gain the fruits fly into the
 * basket, and for a loss they fly out of it. The side not tied to the basket stays zero, so each
 * FruitController picks a random screen point for it.
 */
using UnityEngine;

public class FruitsAnimationController : MonoBehaviour {

    public MinMax fruitsRange;
    public GameObject[] fruits;
    public UnityEngine.UI.Text text;
    public GameObject kosik;
    public Camera cam;
    public Color removeColor;
    public Color addColor;

    private Vector2 startPos = Vector2.zero;
    private Vector2 endPos = Vector2.zero;

    /// <summary>
    /// Inicializacia animácie ovocia - kedy sa toho vytvorí urcitý počet prefabov
    /// </summary>
    /// <param name="number">Cislo, ktoré chcem zobrazit v animácií použitím ovocia</param>
    public void Initialize(int number)
    {
        text.text = string.Empty;
        
        //ak pridavam
        if(number > 0)
        {
            text.color = addColor;
            endPos = kosik.transform.position;
            // Only positive numbers get an explicit plus, because negative numbers already carry
            // their minus when appended below.
            text.text = "+";
        }
        //ak odoberam
        else if(number<0)
        {
            text.color = removeColor;
            // The end stays zero, so removed fruits leave the basket toward a random point.
            startPos = kosik.transform.position;            
        }
        
        text.text += number;

        // Negative amounts use their size, so -300 spawns as many fruits as +300.
        int count = GetFruitsCount(Mathf.Abs(number)); 
        if(cam == null)
            cam = Camera.main;
  
        for (int i = 0; i < count; i++)
        {
            GameObject frt = Instantiate(fruits[UnityEngine.Random.Range(0, fruits.Length)], transform);

            FruitController controller = frt.GetComponent<FruitController>();
            controller.Initialize(startPos, endPos, cam);
        }

        foreach (var item in fruits)
            Destroy(item);

        text.GetComponent<Animation>().Play("FruitsText");
    }
    /// <summary>
    /// Urcuje pocet ovocia na zaklade poctu ovocia
    /// </summary>
    /// <param name="fruits"></param>
    /// <returns></returns>
    private int GetFruitsCount(int fruits)
    {
        int number = 5;
        if(fruits < 50)
        {
            // For example, 30 gives 30/20 = 1. An amount of 0 gives 0, which is clamped up to 1,
            // so even a zero change spawns one fruit.
            number = fruits / 20;
            number = Mathf.Clamp(number, 1, 2);
        }
        else if (fruits >= 50 && fruits < 500)
        {
            // For example, 300 gives 300/80 = 3, which lies within 2..5.
            number = fruits / 80;
            number = Mathf.Clamp(number, 2, 5);
        }
        else if (fruits >= 500 && fruits < 2000)
        {
            number = fruits / 250;
            number = Mathf.Clamp(number, 5, 7);
        }
        else if (fruits >= 2000)
        {
            // For example, 2000 gives 5, clamped up to 7, and 4000 or more gives 10. Across the
            // bands the count rises from 1 to 10.
            number = fruits / 400;
            number = Mathf.Clamp(number, 7, 10);
        }
        return number;
    }
}

    /// <summary>
    /// Serializable so Unity shows and saves it in the inspector when it is used as a field.
    /// </summary>
    [System.Serializable]
public class MinMax
{
    public int min;
    public int max;
}
