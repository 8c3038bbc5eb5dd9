using Sirenix.OdinInspector;
using UnityEngine;

namespace Area{
    public class AreaChannelCore{
    }
}
