// Stand-ins for outside libraries that the scripts import and use nothing from: declared, empty.
namespace UnityEngine.UI { }
namespace UnityEngine.Advertisements { }
namespace DG.Tweening { }
namespace TalkingdataSDK { }
namespace MiniJSON { }
