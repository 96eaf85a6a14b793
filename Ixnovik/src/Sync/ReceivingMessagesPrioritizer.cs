using System;
using System.Linq;
using StriderMqtt;

namespace Ixnovik.Sync
{
	/// <summary>
	/// Dá uma prioridade para cada mensagem que o device recebe.
	/// </summary>
	public class ReceivingMessagesPrioritizer
    {
	    /// <summary>
	    /// Lower numbers mean higher priority. 9 is the lowest used here.
	    /// </summary>
	    private const int FallbackPriority = 9; // min priority

	    /// <summary>
	    /// Essa prioridade ajuda a organizar quais mensagens vão mandar antes (ex: arquivos/imagens fica muito no final se vc tiver outros dados)
	    /// </summary>
	    public int Prioritize(PublishReceivedEventArgs publish, string message)
	    {
		    // Shared model data ranks first so other records that may depend on it arrive after
		    // it.
		    if (publish.Topic.Contains("/data/apps/common/models/"))
		    {
			    return 1; // max priority
		    }

		    if (publish.Topic.Contains("/control/user/") || publish.Topic.Contains("/control/devices/"))
		    {
			    // Control messages carrying a common model get the same top priority. The match
			    // needs this exact spacing after the colon.
			    if (message.Contains("\"model\": \"common."))
			    {
				    return 1;
			    }
		    }
            
			return FallbackPriority;
	    }
    }
}
