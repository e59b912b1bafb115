namespace VELVEREN.System {
	public static class PrimitiveTool {
        /// <summary>
        /// Returns the bit index of the lowest zero bit, found by binary search over widths 32, 16,
        /// 8, 4, 2 and 1, or -1 when all bits are set.
        /// </summary>
        public static int SearchFreeBitIndex(this ulong value){
            if(value == ulong.MaxValue){
                return -1;
            }
            
            int i = 32;
            int posIndex = 0;
            ulong posOpe = (1ul << i) - 1ul;
            
            #pragma warning disable
            do {

            // If the low i bits are all ones, the search shifts past them and adds i to the
            // position.
            if((value & posOpe) == posOpe){
                value = (value >> i) & posOpe;
                posIndex += i;
            }
            
            i = i / 2;
            posOpe = posOpe >> i;

            } while(i > 0);
            #pragma warning restore

            return posIndex;
        }
	}

}
