using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pool of number renderers taken from this object's children. Each renderer is handed out at most
/// once until it is given back.
/// </summary>
public class cObstacleNumbersManager : MonoBehaviour
{

    public Renderer[] m_Numbers      = null;
    public Renderer[] m_KickerNumbers = null;

    private MaterialPropertyBlock m_WhiteNumbers  = null;
    private MaterialPropertyBlock m_BlueNumbers  = null;

    private List<Renderer> m_RandomNumbers      = new List<Renderer>();
    private List<Renderer> m_RandomKickerNumbers = new List<Renderer>();

    void Awake()
    {
        // Without a master manager nothing is registered or pooled. Both lists then stay empty, so
        // both Get methods return null.
        if(cMasterManager.GetInstance() == null)
            return;
       
        cMasterManager.GetInstance().m_ObstacleNumbersManager = this;

        SetupNumbers();

        // Material stuff
        m_WhiteNumbers        = new MaterialPropertyBlock();
        m_BlueNumbers        = new MaterialPropertyBlock();
        m_WhiteNumbers.SetColor("_Color", Color.white);
        m_BlueNumbers.SetColor("_Color", new Color(0.06274509803921568f, 0.2078431372549020f, 0.5490196078431373f)); 

    }

    void SetupNumbers()
    {
        // Fixed capacities: a 30th untagged child or a 10th kicker-tagged child throws
        // IndexOutOfRangeException. Every child needs a Renderer, or CompareTag is called on null.
        m_Numbers       = new Renderer[29];
        m_KickerNumbers = new Renderer[9];

        int numbersCount = 0;
        int kickerCount = 0;

        // Sort the 2 types of child object into numbers + kicker numbers
        for(int i = 0; i < transform.childCount; ++i)
        {
            Renderer childObject = transform.GetChild(i).GetComponent<Renderer>();

            // Kicker Numbers get sorted into their own array
            if(childObject.CompareTag("KICKER_NUMBER"))
            {
                m_KickerNumbers[kickerCount] = childObject;
                m_RandomKickerNumbers.Add(m_KickerNumbers[kickerCount]);

                // Numbers start hidden; only the Get methods activate them.
                m_KickerNumbers[kickerCount].gameObject.SetActive(false); 
                kickerCount++;
            }
            else // Otherwise they're regular numbers
            {
                m_Numbers[numbersCount]= childObject;
                m_RandomNumbers.Add(m_Numbers[numbersCount]);

                m_Numbers[numbersCount].gameObject.SetActive(false);

                numbersCount++;
            }
        }
    }

    // Randomly select an UNUSED kicker number from our array
    public Renderer GetRandomKickerNumber()
    {
        // Return NOTHING if we've reached our limit
        if(m_RandomKickerNumbers.Count == 0)
            return null;

        // Select a Random index from remaining set
        int index = Random.Range(0, m_RandomKickerNumbers.Count);

        // Random.Range with ints excludes the max, so index is always valid. For example, Count 3
        // gives 0, 1 or 2. The pick is then removed so it can't be drawn again.
        Renderer numberRenderer = m_RandomKickerNumbers[index];

        // Remove that number from rithe array
        m_RandomKickerNumbers.RemoveAt(index);

        // Return the selected index
        numberRenderer.SetPropertyBlock(m_BlueNumbers);
        numberRenderer.gameObject.SetActive(true);

        return numberRenderer;
    }

    // Give Kicker Number back after destruction
    public void GiveKickerNumberBack(Renderer numberRenderer)
    {
        // Add set
        numberRenderer.transform.SetParent(transform);
        // Reparented under the manager and hidden before rejoining the pool. Giving the same
        // renderer back twice adds it twice, so it could then be handed out twice.
        numberRenderer.gameObject.SetActive(false);
        
        m_RandomKickerNumbers.Add(numberRenderer);
    }

    // Randomly select an UNUSED number from our array
    public Renderer GetRandomNumber(bool bEnemy = false)
    {
        // Return NOTHING if we've reached our limit
        if(m_RandomNumbers.Count == 0)
            return null;

        // Select a Random index from remaining set
        int index = Random.Range(0, m_RandomNumbers.Count);

        // Same draw-and-remove as the kicker pool. Enemy numbers get the blue block, others white;
        // kicker numbers are always blue.
        Renderer numberRenderer = m_RandomNumbers[index];

        // Remove that number from rithe array
        m_RandomNumbers.RemoveAt(index);

        // Return the selected index
        if(bEnemy)
            numberRenderer.SetPropertyBlock(m_BlueNumbers);
        else
            numberRenderer.SetPropertyBlock(m_WhiteNumbers);
            
        numberRenderer.gameObject.SetActive(true);

        return numberRenderer;
    }
	
    // Give Number back after destruction
    public void GiveNumberBack(Renderer numberRenderer)
    {
        // Add set
        numberRenderer.transform.SetParent(transform);
        numberRenderer.gameObject.SetActive(false);
        
        m_RandomNumbers.Add(numberRenderer);
    }
}
