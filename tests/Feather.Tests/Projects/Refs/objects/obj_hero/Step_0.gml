hp -= 1;
if (hp < 0) hp = 0;
